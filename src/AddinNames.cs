namespace Evritra.Voice.Utilities.Addin
{
    /// <summary>
    /// Defines addin names.
    /// </summary>
    public class AddinNames
    {
        /// <summary>
        /// Name of voice addin AIRecorder
        /// </summary>
        public const string VoiceAddinAIRecorder = "VoiceAddinAIRecorder";
    }
}
