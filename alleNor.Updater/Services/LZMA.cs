/*
 * Compresses and decompresses streams with the SevenZip LZMA coder, using one header layout: five
 * bytes of coder properties, then, on little-endian machines, the uncompressed length as eight
 * bytes, then the data. Each method can report progress to an optional IUpdateUI, whose maximum is
 * set to the uncompressed length.
 */
using System;
using System.IO;
using SevenZip;
using SevenZip.Compression.LZMA;

namespace alleNor.Updater.Services
{
    public class LZMA
    {
        private static readonly CoderPropID[] propIDs =  {
											CoderPropID.DictionarySize,
											CoderPropID.PosStateBits,
											CoderPropID.LitContextBits,
											CoderPropID.LitPosBits,
											CoderPropID.Algorithm,
											CoderPropID.NumFastBytes,
											CoderPropID.MatchFinder,
											CoderPropID.EndMarker
										};

        /// <summary>
        /// Values pair by position with propIDs, giving a 2 MiB (1 &lt;&lt; 21) dictionary and no
        /// end marker, so decoding relies on the stored length.
        /// </summary>
        private static readonly object[] properties = {
										1 << 21,
										2,
										3,
										0,
										2,
										128,
										"bt4",
										false
									};



        public static void Compress(Stream sin, Stream sout, IUpdateUI progress)
        {
            Encoder encoder = new Encoder();
            encoder.SetCoderProperties(propIDs, properties);
            encoder.WriteCoderProperties(sout);

            if (BitConverter.IsLittleEndian)
            {
                Byte[] fileLength = BitConverter.GetBytes(sin.Length);
                sout.Write(fileLength, 0, fileLength.Length);
            }
            
            if(progress != null)
                progress.SetProgressMaximum(sin.Length);
            encoder.Code(sin, sout, -1, -1, progress);
            sout.Flush();
        }

        public static void Decompress(Stream sin, Stream sout, IUpdateUI progress)
        {
            Byte[] properties = new Byte[5];
            // These five bytes are the properties that Compress writes first.
            if (sin.Read(properties, 0, 5) != 5)
                throw (new InvalidDataException("Unexpected end of file."));
            Decoder decoder = new Decoder();
            decoder.SetDecoderProperties(properties);

            long outSize = 0;
            if (BitConverter.IsLittleEndian)
            {
                for (int i = 0; i < 8; i++)
                {
                    int b = sin.ReadByte();
                    if (b < 0) throw (new InvalidDataException("Unexpected end of file."));
                    // Rebuilds the length low byte first; for example, bytes 00 10 00 00 00 00 00
                    // 00 give 4096.
                    outSize |= ((long)(byte)b) << (i * 8);
                }
            }
            if (progress != null)
                progress.SetProgressMaximum(outSize);
            decoder.Code(sin, sout, -1, outSize, progress);
        }
    }
}
