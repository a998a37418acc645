// Stand-in for the LZMA SDK's encoder and decoder (the SDK is not served by the package
// registry); only the members the Updater calls. Raw LZMA is coded by SharpCompress, which
// always uses pb 2, lc 3, lp 0 and bt4; the dictionary size, fast bytes and end marker are
// taken from SetCoderProperties.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public class Encoder
    {
        private int _dictionarySize = 1 << 22;
        private int _numFastBytes = 32;
        private bool _endMarker;

        public void SetCoderProperties(CoderPropID[] propIDs, object[] properties)
        {
            for (int i = 0; i < propIDs.Length; i++)
            {
                switch (propIDs[i])
                {
                    case CoderPropID.DictionarySize:
                        _dictionarySize = (int)properties[i];
                        break;
                    case CoderPropID.NumFastBytes:
                        _numFastBytes = (int)properties[i];
                        break;
                    case CoderPropID.EndMarker:
                        _endMarker = (bool)properties[i];
                        break;
                }
            }
        }

        private LzmaEncoderProperties Properties
        {
            get { return new LzmaEncoderProperties(_endMarker, _dictionarySize, _numFastBytes); }
        }

        /// <summary>
        /// Writes the 5 property bytes that the decoder needs.
        /// </summary>
        public void WriteCoderProperties(Stream outStream)
        {
            using (var lzma = new LzmaStream(Properties, false, Stream.Null))
            {
                outStream.Write(lzma.Properties, 0, lzma.Properties.Length);
            }
        }

        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            long start = outStream.Position;
            long read = 0;
            var lzma = new LzmaStream(Properties, false, outStream);
            var buffer = new byte[1 << 16];
            int count;
            while ((count = inStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                lzma.Write(buffer, 0, count);
                read += count;
                if (progress != null)
                    progress.SetProgress(read, outStream.Position - start);
            }
            // Closing flushes the coder; the output stream stays open.
            lzma.Close();
        }
    }

    public class Decoder
    {
        private byte[] _properties;

        public void SetDecoderProperties(byte[] properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Decodes <paramref name="outSize"/> bytes; progress gets the bytes written so far as outSize.
        /// </summary>
        public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
        {
            var lzma = new LzmaStream(_properties, inStream, inSize, outSize);
            var buffer = new byte[1 << 16];
            long written = 0;
            int count;
            while ((count = lzma.Read(buffer, 0, buffer.Length)) > 0)
            {
                outStream.Write(buffer, 0, count);
                written += count;
                if (progress != null)
                    progress.SetProgress(inSize, written);
            }
            if (written < outSize)
                throw new InvalidDataException("Unexpected end of file.");
        }
    }
}
