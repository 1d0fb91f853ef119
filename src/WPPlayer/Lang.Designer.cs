namespace WPPlayer {
    /// <summary>
    ///   Klasa zasobu wyszukiwania z określonymi ciągami itd.
    /// </summary>
    // Ta klasa została automatycznie wygenerowana przez klasę StronglyTypedResourceBuilder
    // za pośrednictwem narzędzia takiego jak ResGen lub Visual Studio.
    // Aby dodać lub usunąć składową, edytuj plik ReSX i ponownie uruchom narzędzie ResGen
    // z opcją /str lub ponownie utwórz projekt programu VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Lang {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Lang() {
        }
        
        /// <summary>
        ///   Zwraca buforowane wystąpienie klasy ResourceManager używane przez tę klasę.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("WPPlayer.Lang", typeof(Lang).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Przesłania właściwość CurrentUICulture bieżącego wątku dla wszystkich
        ///   przypadków przeszukiwania zasobów za pomocą tej klasy zasobu wyszukiwania z określonymi ciągami.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do wszystkie utwory.
        /// </summary>
        public static string AllTracks {
            get {
                return ResourceManager.GetString("AllTracks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Chcesz włączyć odtwarzacz w tle?.
        /// </summary>
        public static string BackgroundPlayerQuestion {
            get {
                return ResourceManager.GetString("BackgroundPlayerQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Wyślij raport o błędzie.
        /// </summary>
        public static string ErrorReportBtn {
            get {
                return ResourceManager.GetString("ErrorReportBtn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Wysyłanie raportu oraz aktualnej playlisty....
        /// </summary>
        public static string ErrorReportSending {
            get {
                return ResourceManager.GetString("ErrorReportSending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Aplikacja WP Player została zamknięta z powodu wystąpienia nieoczekiwanego błędu.
        ///
        ///Czy chcesz wysłać raport do czeloby kto to może i musi naprawić?.
        /// </summary>
        public static string ErrorUnhandledException {
            get {
                return ResourceManager.GetString("ErrorUnhandledException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Plik nie znaleziony.
        /// </summary>
        public static string FileDoesNotExists {
            get {
                return ResourceManager.GetString("FileDoesNotExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do WYŁ.
        /// </summary>
        public static string IsOFF {
            get {
                return ResourceManager.GetString("IsOFF", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do WŁ.
        /// </summary>
        public static string IsON {
            get {
                return ResourceManager.GetString("IsON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Biblioteka muzyczna pusta!.
        /// </summary>
        public static string LibraryEmpty {
            get {
                return ResourceManager.GetString("LibraryEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Wczytaj bibliotekę.
        /// </summary>
        public static string LoadMediaLibrary {
            get {
                return ResourceManager.GetString("LoadMediaLibrary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Wczytaj utwór.
        /// </summary>
        public static string LoadTrack {
            get {
                return ResourceManager.GetString("LoadTrack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do O programie.
        /// </summary>
        public static string PanoramaItemAboutTitle {
            get {
                return ResourceManager.GetString("PanoramaItemAboutTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Ustawienia.
        /// </summary>
        public static string PanoramaItemSettingsTitle {
            get {
                return ResourceManager.GetString("PanoramaItemSettingsTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Odtwarzacz.
        /// </summary>
        public static string PlayerTitle {
            get {
                return ResourceManager.GetString("PlayerTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do WP Player.
        /// </summary>
        public static string ProgrammName {
            get {
                return ResourceManager.GetString("ProgrammName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Powtarzanie albumu.
        /// </summary>
        public static string RepeatAlbum {
            get {
                return ResourceManager.GetString("RepeatAlbum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Powtarzanie wszystkich utworów.
        /// </summary>
        public static string RepeatAll {
            get {
                return ResourceManager.GetString("RepeatAll", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Powtarzanie.
        /// </summary>
        public static string RepeatTitle {
            get {
                return ResourceManager.GetString("RepeatTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do  Powtarzanie utworu.
        /// </summary>
        public static string RepeatTrack {
            get {
                return ResourceManager.GetString("RepeatTrack", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Czy potrzebna jest aktywacja?
        ///
        ///Ponowne uruchomienie zostanie wykonane automatycznie..
        /// </summary>
        public static string RestartApp {
            get {
                return ResourceManager.GetString("RestartApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Zapisz stan odtwarzacza.
        /// </summary>
        public static string SavePlayerState {
            get {
                return ResourceManager.GetString("SavePlayerState", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Losowa kolejność.
        /// </summary>
        public static string ShuffleTitle {
            get {
                return ResourceManager.GetString("ShuffleTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Wersja oprogramowania: {0}.
        /// </summary>
        public static string SoftwareVersion {
            get {
                return ResourceManager.GetString("SoftwareVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Wsparcie.
        /// </summary>
        public static string Support {
            get {
                return ResourceManager.GetString("Support", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Wsparcie.
        /// </summary>
        public static string SupportInfoTitle {
            get {
                return ResourceManager.GetString("SupportInfoTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Strona programu WP Player.
        /// </summary>
        public static string SupportSite {
            get {
                return ResourceManager.GetString("SupportSite", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Synchronizuj z iTunes.
        /// </summary>
        public static string Sync {
            get {
                return ResourceManager.GetString("Sync", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Lista wykonawców.
        /// </summary>
        public static string TrackListTitle {
            get {
                return ResourceManager.GetString("TrackListTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Tryb próbny.
        /// </summary>
        public static string TrialMode {
            get {
                return ResourceManager.GetString("TrialMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Wyszukuje zlokalizowany ciąg znaków podobny do Aktualizowanie biblioteki muzycznej...
        /// </summary>
        public static string UpdateMediaLibrary {
            get {
                return ResourceManager.GetString("UpdateMediaLibrary", resourceCulture);
            }
        }
    }
}
