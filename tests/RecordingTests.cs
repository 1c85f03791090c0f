/*
 * Checks that SavingWaveProvider passes the outgoing stream through to its reader and, when
 * recording is on, mixes both directions into one WAV file under the storage folder's Records
 * directory. Each test writes paired In and Out buffers, reads back what would be played, disposes
 * the provider, then inspects the folder.
 */
using System;
using System.IO;
using System.Linq;
using NAudio.Wave;
using RenbeTor.Services;
using Xunit;

namespace RenbeTor.Tests
{
    public class RecordingTests
    {
        /// <summary>
        /// Builds count 16-bit samples all equal to value, two bytes each, so 800 samples make the
        /// 1600 bytes written below.
        /// </summary>
        static byte[] Samples(short value, int count)
        {
            return Enumerable.Range(0, count).SelectMany(i => BitConverter.GetBytes(value)).ToArray();
        }

        [Fact]
        public void BothSidesOfACallAreMixedIntoTheFileKeptWithTheCall()
        {
            string records = Path.Combine(Storage.Clean(), "Records");
            var provider = new SavingWaveProvider("+359888123456", true);
            byte[] heard = Samples(2000, 800);
            for (int i = 0; i < 4; i++)
            {
                provider.Write(Samples(1000, 800), 0, 1600, SavingWaveProvider.Mode.In);
                provider.Write(heard, 0, heard.Length, SavingWaveProvider.Mode.Out);
            }
            // Read gives back the Out data unchanged, not the mix; the In side only reaches the
            // recording.
            var played = new byte[heard.Length];
            Assert.Equal(heard.Length, provider.Read(played, 0, played.Length));
            Assert.Equal(heard, played);

            // PortConnectionService reads the path when the call ends, seconds later.
            DateTime started = DateTime.Now;
            PhoneApp.Until(() => DateTime.Now.Second != started.Second);
            string kept = provider.FilePath;
            provider.Dispose();
            // Once disposed, the provider yields no more data.
            Assert.Equal(0, provider.Read(played, 0, played.Length));

            // Exactly one file is left, and its name ends without the number's leading plus sign.
            Assert.Equal(new[] { kept }, Directory.GetFiles(records));
            Assert.EndsWith("__359888123456.wav", kept);
            using (var wav = new WaveFileReader(kept))
            {
                Assert.Equal(8000, wav.WaveFormat.SampleRate);
                Assert.Equal(1, wav.WaveFormat.Channels);
                Assert.True(wav.SampleCount > 0);
                var frame = wav.ReadNextSampleFrame();
                // The first frame is the sum of both sides, 1000 + 2000 = 3000, scaled to a float
                // by 32768 and compared to three decimal places.
                Assert.Equal(3000f / 32768, frame[0], 3);
            }
        }

        [Fact]
        public void WithoutRecordingNoFileIsMade()
        {
            string folder = Storage.Clean();
            // With recording off the stream still plays through, but no Records folder is ever
            // created.
            var provider = new SavingWaveProvider("0888123456", false);
            byte[] heard = Samples(2000, 800);
            provider.Write(Samples(1000, 800), 0, 1600, SavingWaveProvider.Mode.In);
            provider.Write(heard, 0, heard.Length, SavingWaveProvider.Mode.Out);
            var played = new byte[heard.Length];
            Assert.Equal(heard.Length, provider.Read(played, 0, played.Length));
            provider.Dispose();
            Assert.False(Directory.Exists(Path.Combine(folder, "Records")));
        }
    }
}
