/*
 * Maps readable names to one-character strings from the Unicode private-use range. Each string
 * only shows as a symbol when it is drawn in a font that defines that code point. The properties
 * are instance getters returning fixed literals, so callers need an Icons object, though every
 * instance gives identical values.
 */
namespace BridaVan.Quarivan.Client.Themes
{
    /// <summary>
    /// Has no fields and no constructor logic, so creating several instances costs nothing and
    /// changes nothing.
    /// </summary>
    public class Icons
    {
        public string Navigation { get { return "\uf0c9"; } }
        public string Circle { get { return "\uf111"; } }
        public string Microphone { get { return "\uF130"; } }
		public string MicrophoneSlash { get { return "\uF131"; } }
		public string Redo { get { return "\uF2EA"; } }
		public string Reset { get { return "\uF2F1"; } }
		public string StopWatch { get { return "\uF2F2"; } }
		public string Play { get { return "\uF04B"; } }
		public string PlayCircled { get { return "\uF144"; } }
		public string PlayOutlinedCircled { get { return "\uF144"; } }
		public string PauseOutlinedCircled { get { return "\uF28B"; } }
		public string Speaker { get { return "\uF6A8"; } }
		public string Mute { get { return "\uF6A9"; } }
		public string Turtle { get { return "\uF726"; } }
		public string Rabit { get { return "\uF709"; } }
		public string BackArrow { get { return "\uF177"; } }
		public string Pause { get { return "\uF04C"; } }
		public string PauseCircled { get { return "\uF28B"; } }
		public string CheckCircled { get { return "\uF058"; } }
		public string Check { get { return "\uF00C"; } }
		public string Notification { get { return "\uF0F3"; } }
		public string Instagram { get { return "\uF16D"; } }
		public string Facebook { get { return "\uF39E"; } }
		public string Twitter { get { return "\uF099"; } }
		public string WhatsApp { get { return "\uF232"; } }
		public string Texting { get { return "\uF27A"; } }
		public string Messanger { get { return "\uF39F"; } }
		public string Share { get { return "\uF1E0"; } }
		public string Star { get { return "\uF005"; } }
		public string Download { get { return "\uF019"; } }
		public string Trash { get { return "\uF1F8"; } }
		public string Bookmark { get { return "\uF02E"; } }
		public string Book { get { return "\uF518"; } }
		public string BookClosed { get { return "\uF5D9"; } }
		public string Lips { get { return "\uF600"; } }
		public string Ear { get { return "\uF5F0"; } }
		public string BookReader { get { return "\uF5DA"; } }
		public string Pencil { get { return "\uF303"; } }
		public string Font { get { return "\uF034"; } }
		public string Info { get { return "\uF05A"; } }
		public string XCircled { get { return "\uF057"; } }
		public string X { get { return "\uF00D"; } }
		public string Brain { get { return "\uF5DC"; } }
		public string Bug { get { return "\uF188"; } }
		public string Rewind { get { return "\uF04A"; } }
		public string Forward { get { return "\uF04E"; } }
		public string Shuffle { get { return "\uF074"; } }
		public string Repeat { get { return "\uF363"; } }
		public string Shadow { get { return "\uF749"; } }
		public string HeadPhones { get { return "\uF8C2"; } }
		public string DownloadOutlinedCircled { get { return "\uF0AB"; } }
	}
}
