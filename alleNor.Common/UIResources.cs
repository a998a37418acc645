namespace alleNor.Common {
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei
    // ausführen und dann ResGen mit der /str-Option erneut ausführen, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class UIResources {
        
        /// <summary>
        /// Created on first use by the ResourceManager getter and shared by every property of this
        /// class.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null until set; while null, each lookup uses the calling thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor is internal because the class is used only through its static members.
        /// The attribute silences the analyzer warning about a constructor that is never called.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UIResources() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Lazy creation without a lock. Two threads arriving together may each build a
                // manager, and the last assignment wins. Both read the same assembly and base
                // name.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the embedded resource name, namespace plus class.
                    // If it drifts after a rename, lookups throw MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("alleNor.Common.UIResources", typeof(UIResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen 
        ///   Threads für alle Ressourcenzugriffe, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            // The field is static, so a new culture applies to every later lookup in the process,
            // on all threads.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Über ähnelt.
        /// </summary>
        public static string About {
            get {
                // Returns null when the key is missing from the chosen culture and from the
                // neutral fallback.
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Zusätzliche Informationen ähnelt.
        /// </summary>
        public static string AdditionalInformation {
            get {
                return ResourceManager.GetString("AdditionalInformation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Abbrechen ähnelt.
        /// </summary>
        public static string Btn_Cancel {
            get {
                return ResourceManager.GetString("Btn_Cancel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die OK ähnelt.
        /// </summary>
        public static string Btn_OK {
            get {
                return ResourceManager.GetString("Btn_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Farbe wählen ähnelt.
        /// </summary>
        public static string ChooseColor {
            get {
                return ResourceManager.GetString("ChooseColor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Technisches ausblenden ähnelt.
        /// </summary>
        public static string HideTechnical {
            get {
                return ResourceManager.GetString("HideTechnical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Lizenz ähnelt.
        /// </summary>
        public static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Dieses Programm ist Postcardware ähnelt.
        /// </summary>
        public static string LicensePostcardWare {
            get {
                return ResourceManager.GetString("LicensePostcardWare", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Auf Aktualisierungen prüfen ähnelt.
        /// </summary>
        public static string MnuCheckForUpdatesNow {
            get {
                return ResourceManager.GetString("MnuCheckForUpdatesNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Sprachen ähnelt.
        /// </summary>
        public static string MnuLanguages {
            get {
                return ResourceManager.GetString("MnuLanguages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Automatisch nach Updates suchen ähnelt.
        /// </summary>
        public static string MnuUpdateAutoUpdate {
            get {
                return ResourceManager.GetString("MnuUpdateAutoUpdate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Updates ähnelt.
        /// </summary>
        public static string MnuUpdates {
            get {
                return ResourceManager.GetString("MnuUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die (keine Schriftart gewählt) ähnelt.
        /// </summary>
        public static string NoFontSelected {
            get {
                return ResourceManager.GetString("NoFontSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Jetzt neu starten ähnelt.
        /// </summary>
        public static string Q_RestartProgramNow {
            get {
                return ResourceManager.GetString("Q_RestartProgramNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Technisches anzeigen ähnelt.
        /// </summary>
        public static string ShowTechnical {
            get {
                return ResourceManager.GetString("ShowTechnical", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Eine unbehandelte Ausnahme ist aufgetreten ähnelt.
        /// </summary>
        public static string UncatchedExceptionOccured {
            get {
                return ResourceManager.GetString("UncatchedExceptionOccured", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static System.Drawing.Bitmap Updater {
            get {
                // A missing entry gives null, which passes the cast. An entry of another type
                // throws InvalidCastException.
                object obj = ResourceManager.GetObject("Updater", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
