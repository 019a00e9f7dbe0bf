// A stand-in for the framework's System.Speech, which Mono does not ship. It has only the members
// that GameForm calls, and "speaks" by writing one line to standard output.

namespace System.Speech.Synthesis
{
    public class Prompt
    {
    }

    public sealed class SpeechSynthesizer
    {
        public Prompt SpeakAsync(string textToSpeak)
        {
            Console.WriteLine("[speech] " + textToSpeak);
            return new Prompt();
        }

        public void SpeakAsyncCancelAll()
        {
        }
    }
}
