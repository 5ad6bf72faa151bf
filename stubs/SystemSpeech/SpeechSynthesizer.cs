// Stand-in for System.Speech.Synthesis (the Windows speech engine): hands the text on to Debian's
// espeak-ng; with the setting SPEECH_OUTPUT_WAV (environment, a file path) it speaks into that
// WAV file instead of the sound device.
using System.Diagnostics;
using System.Globalization;

namespace System.Speech.Synthesis
{
    public enum VoiceGender { NotSet, Male, Female, Neutral }

    public enum VoiceAge { NotSet, Child = 10, Teen = 15, Adult = 30, Senior = 65 }

    public class SpeechSynthesizer : IDisposable
    {
        private string voice = "en";

        /// <summary>0 to 100.</summary>
        public int Volume { get; set; } = 100;

        /// <summary>-10 to 10.</summary>
        public int Rate { get; set; }

        public void SelectVoiceByHints(VoiceGender gender, VoiceAge age)
        {
            SelectVoiceByHints(gender, age, 0, CultureInfo.GetCultureInfo("en"));
        }

        public void SelectVoiceByHints(VoiceGender gender, VoiceAge age, int voiceAlternate, CultureInfo culture)
        {
            voice = culture.TwoLetterISOLanguageName + (gender == VoiceGender.Female ? "+f3" : "");
        }

        /// <summary>Speaks on a process of its own; returns at once.</summary>
        public void SpeakAsync(string textToSpeak)
        {
            Speak(textToSpeak, false);
        }

        public void Speak(string textToSpeak)
        {
            Speak(textToSpeak, true);
        }

        private void Speak(string text, bool wait)
        {
            string wav = Environment.GetEnvironmentVariable("SPEECH_OUTPUT_WAV");
            var start = new ProcessStartInfo("espeak-ng")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                Arguments = string.Format(CultureInfo.InvariantCulture, "-v {0} -a {1} -s {2}{3}", voice, Volume * 2, 175 + Rate * 15,
                    string.IsNullOrEmpty(wav) ? "" : " -w \"" + wav + "\""),
            };
            var process = Process.Start(start);
            process.StandardInput.Write(text);
            process.StandardInput.Close();
            if (wait) process.WaitForExit();
        }

        public void Dispose()
        {
        }
    }
}
