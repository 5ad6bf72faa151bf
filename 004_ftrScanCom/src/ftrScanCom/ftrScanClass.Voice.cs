using System;
using System.Globalization;
using System.Speech.Synthesis;

namespace ftrScanCom
{
    public partial class ftrScanClass
    {
        /// <summary>
        /// Speaks the text in the language lang (a culture name such as "en" or "hi") with an
        /// adult female voice. Returns "0" when it was handed to the speech engine, "1" when not.
        /// </summary>
        public string PlayVoice(string text, string lang)
        {
            try
            {
                var synth = new SpeechSynthesizer();
                synth.SelectVoiceByHints(VoiceGender.Female, VoiceAge.Adult, 0, CultureInfo.GetCultureInfo(lang));
                synth.SpeakAsync(text);
                return "0";
            }
            catch (Exception)
            {
                return "1";
            }
        }
    }
}
