/*
 * Supplies the app's interface wording in two languages through IText. English and Spanish each
 * implement every member as a getter that returns a fixed literal, and the static Text class holds
 * the current one. Callers read Text.Instance, which falls back to English until Set is called
 * with a TaughtIn value. Set replaces the shared object, so later reads of Instance return the
 * other language, while references taken earlier keep the old one. Some strings contain a literal
 * ~, and ListeningTitle contains a literal [x]; they come back unchanged, so any filling-in
 * happens wherever they are shown.
 */
using BridaVan.Quarivan.Shared.Enums;

namespace BridaVan.Quarivan.Client.Texts
{
    /// <summary>
    /// English wording, and also the default, because Instance constructs it when nothing has been
    /// set. The getters keep no state and return the same literal on every call, so instances can
    /// be created and replaced without cleanup.
    /// </summary>
    public class English : IText
    {
        public string Speaking { get { return "Speaking"; } }
        public string Reading { get { return "Reading"; } }
        public string Writing { get { return "Writing"; } }
        public string Listening { get { return "Listening"; } }
        public string ComingSoon { get { return "Coming Soon"; } }
        public string NoInternetConnection { get { return "Connection error. Please make sure you are connected to the Internet."; } }
        public string Close { get { return "Close"; } }
        public string Cancel { get { return "Cancel"; } }
        /// <summary>
        /// The ~ is not replaced by this class; the sentence only reads fully once something is put
        /// in its place by the caller.
        /// </summary>
        public string AreYouSureYouWantToDelete { get { return "Are you sure you want to delete the files for ~?"; } }
        public string Yes { get { return "Yes"; } }
        public string Lesson { get { return "Lesson"; } }
        public string Test { get { return "Test"; } }
        public string MicrophonePermission { get { return "The speaking lessons require access to the microphone"; } }
        public string Accept { get { return "Accept"; } }
        public string Deny { get { return "Deny"; } }
        public string MissingTargetTextToSpeech { get { return "Your phone is missing ~ text to speech package."; } }
        public string CantRecord { get { return "Something went wrong and we can't record your voice right now. You may continue by tapping the play button on the screen."; } }
        public string AskForReview { get { return "Leave us a review"; } }
        public string NotNow { get { return "Not Now"; } }
        public string PermissionDenied { get { return "You may still continue the lecture, just tap the play button when asked a question. If you change your mind you can always grant permissions to the app just look for the app's permission settings on your device's settings."; } }
        /// <summary>
        /// The @ verbatim prefix changes nothing here, since the text has no backslashes or line
        /// breaks; it reads the same as an ordinary literal.
        /// </summary>
        public string Finished { get { return @"That's the end of the test. Do you want to start all over?"; } }
        public string SpeechRecognitionIsRequired { get { return "Speech recognition access is required. Go to the app's settings on your device's settings to grant permission"; } }
        public string MicrophoneIsRequired { get { return "Microphone access is required. Go to the app's settings on your device's settings to grant permission"; } }
        public string MediaFailed { get { return "Failed to load the audio file. Please try again."; } }
        public string Okay { get { return "Okay"; } }
		/// <summary>
		/// Uses [x] rather than the ~ used by other members, so code filling in this string has to
		/// look for that token instead.
		/// </summary>
		public string ListeningTitle { get { return "Translate [x] into English"; } }
		public string ListeningSubtitle { get { return "Select the a person to translate"; } }
		public string SpeechRecognitionFailed { get { return "An error occurred while attempt to understand speech"; } }
		public string FlashCards { get { return "Flashcards"; } }
		public string Correct { get { return "Correct"; } }
		public string Wrong { get { return "Wrong"; } }
		public string Total { get { return "Total"; } }
		public string Declarative { get { return "Declarative"; } }		
		public string Question { get { return "Question"; } }
		public string Response { get { return "Response"; } }
		public string Imperative { get { return "Imperative"; } }
		public string AskToShare { get { return "~ is better with friends"; } }
		public string Share { get { return "Share"; } }
		public string ShareLinkTitle { get { return "Let's learn ~"; } }
		public string UnexpectedError { get { return "The application has encountered an unknown error. It doesn't appear to have affected your data, but our technical staff have been automatically notified and will be looking into this with the utmost urgency."; } }
    }

    /// <summary>
    /// Spanish wording with the same members as English, declared in a different order; because
    /// callers reach them through IText by name, the order has no effect. Set chooses this class
    /// for every TaughtIn value other than English.
    /// </summary>
    public class Spanish : IText
    {
        public string Speaking { get { return "Hablar"; } }
        public string Reading { get { return "Leer"; } }
        public string Writing { get { return "Escribir"; } }
        public string Listening { get { return "Escuchar"; } }
        public string ComingSoon { get { return "Próximamente"; } }
        public string NoInternetConnection { get { return "Error de conexión. Asegúrate de estar conectado a Internet."; } }
        public string Close { get { return "Cerrar"; } }
        public string Cancel { get { return "Cancelar"; } }
        public string AreYouSureYouWantToDelete { get { return "¿Estás seguro de que quieres eliminar el archivo ~?"; } }
        public string Yes { get { return "sí"; } }
        public string Lesson { get { return "Lección"; } }
        public string Test { get { return "Prueba"; } }
        public string MicrophonePermission { get { return "Las lecciones de hablar requieren acceso al micrófono."; } }
        public string Accept { get { return "Aceptar"; } }
        public string Deny { get { return "Negar"; } }
        public string MissingTargetTextToSpeech { get { return "A su teléfono le falta el paquete de texto a voz en ~."; } }
        public string PermissionDenied { get { return "Todavía puede continuar la lección, solo toque el botón de reproducción cuando se le haga una pregunta. Si cambia de opinión, siempre puede otorgar permisos a la aplicación, solo busque la configuración de permisos de la aplicación en la configuración de su dispositivo."; } }
        public string CantRecord { get { return "Algo salió mal y no podemos grabar tu voz en este momento. Puede continuar tocando el botón de reproducción en la pantalla."; } }
        public string AskForReview { get { return "Recomiende la aplicación"; } }
        public string NotNow { get { return "Ahora no"; } }
        public string Finished { get { return @"Este es el final de la prueba. ¿Quieres empezar de nuevo?"; } }
        public string SpeechRecognitionIsRequired { get { return "Se requiere acceso de reconocimiento de voz. Vaya a la configuración de la aplicación en la configuración de su dispositivo para otorgar permiso"; } }
        public string MicrophoneIsRequired { get { return "Se requiere acceso de micrófono. Vaya a la configuración de la aplicación en la configuración de su dispositivo para otorgar permiso"; } }
        public string MediaFailed { get { return "Error al cargar el archivo de audio. Inténtalo de nuevo."; } }
        public string Okay { get { return "Bueno"; } }
		public string Correct { get { return "Correcto"; } }
		public string Wrong { get { return "Mal"; } }
		public string Total { get { return "Total"; } }
		/// <summary>
		/// As in English, [x] marks where a value goes, here inside a sentence asking for a
		/// translation into Spanish.
		/// </summary>
		public string ListeningTitle { get { return "Traduce [x] al español"; } }
		public string ListeningSubtitle { get { return "Seleccione la persona para traducir"; } }
		public string SpeechRecognitionFailed { get { return "Se produjo un error al intentar comprender el habla"; } }
		public string FlashCards { get { return "Tarjetas didácticas"; } }		
		public string Declarative { get { return "Declarativo"; } }
		public string Question { get { return "Pregunta"; } }
		public string Response { get { return "Respuesta"; } }
		public string Imperative { get { return "Imperativo"; } }
		public string AskToShare { get { return "El ~ es mejor con amigos"; } }
		public string Share { get { return "Comparte"; } }
		public string ShareLinkTitle { get { return "Aprendamos a hablar ~"; } }
		public string UnexpectedError { get { return "La aplicación ha encontrado un error desconocido. No parece haber afectado sus datos, pero nuestro personal técnico ha sido notificado automáticamente y lo estudiará con la mayor urgencia."; } }
	}

    /// <summary>
    /// Static holder for the current IText. The private constructor prevents instances, so all
    /// access goes through Instance and Set.
    /// </summary>
    public class Text
    {
        /// <summary>
        /// Null until the first read of Instance or the first call to Set; as a static field it is
        /// shared across the whole process.
        /// </summary>
        private static IText _text;
        /// <summary>
        /// The ?? with assignment creates English only when _text is still null and stores it, so
        /// later reads return that same object until Set swaps it.
        /// </summary>
        public static IText Instance { get { return _text ?? (_text = new English()); } }

        private Text() { }
        /// <summary>
        /// English gives English, and any other TaughtIn value gives Spanish. Each call builds a
        /// new object even when the language is unchanged, so identity checks against an earlier
        /// Instance will fail after any Set.
        /// </summary>
        public static void Set(TaughtIn taughtIn)
        {
            // The (IText) cast gives both branches of the conditional the common type IText;
            // without it English and Spanish have no conversion between them, and language
            // versions without target-typed conditionals reject the expression.
            _text = taughtIn == TaughtIn.English ? new English() : (IText)new Spanish();
        }
    }
}
