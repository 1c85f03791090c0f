/*
 * Buffers call audio at 8 kHz, 16-bit mono. Out data is queued in playWaveProvider for Read to
 * hand on for playback. When recording is on, In and Out data also go into two separate buffers,
 * which a mixer sums into a WAV file. The record buffers, mixer and writer are built through
 * Lazy<T>, so no file is created until both sides have buffered audio. After Dispose, Read returns
 * 0 and Write drops its data.
 */
using System;
using System.Linq;
using RenbeTor.Helpers.Common;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using System.IO;

namespace RenbeTor.Services
{
   internal class SavingWaveProvider : IWaveProvider, IDisposable
   {
      const string VoiceFolder = "Records";
      public enum Mode { In, Out };

      private readonly string callNumber;
      private BufferedWaveProvider playWaveProvider;
      private Lazy< BufferedWaveProvider> recordInWaveProvider;
      private Lazy<BufferedWaveProvider> recordOutWaveProvider;
      
      private Lazy< MixingSampleProvider> mixer;
      private Lazy< WaveFileWriter> writer;
      private WaveFormat waveFormat;
      private string filePath;
      private bool isDisposed;
      private bool hasRecord;
      public SavingWaveProvider(string callNumber, bool hasRecord)
      {
         this.hasRecord = hasRecord;
         this.callNumber = callNumber;
         this.playWaveProvider = this.CreateBufferedWaveProvider();
         this.recordInWaveProvider = new Lazy<BufferedWaveProvider>(this.CreateBufferedWaveProvider);
         this.recordOutWaveProvider = new Lazy<BufferedWaveProvider>(this.CreateBufferedWaveProvider);
         this.mixer = new Lazy<MixingSampleProvider>(this.CreateMixingSampleProvider);
         this.writer = new Lazy<WaveFileWriter>(this.CreateWaveFileWriter);
      }

      private MixingSampleProvider CreateMixingSampleProvider()
      {
         // The mixer works on IEEE float samples, so its rate and channel count are taken from
         // WaveFormat. AddMixerInput wraps each 16-bit buffer as a float source.
         MixingSampleProvider result = new MixingSampleProvider(WaveFormat.CreateIeeeFloatWaveFormat(this.WaveFormat.SampleRate, this.WaveFormat.Channels));
         result.ReadFully = false;
         result.AddMixerInput(this.recordInWaveProvider.Value);
         result.AddMixerInput(this.recordOutWaveProvider.Value);
         return result;
      }

      private BufferedWaveProvider CreateBufferedWaveProvider()
      {
         return new BufferedWaveProvider(this.WaveFormat);
      }

      private WaveFileWriter CreateWaveFileWriter()
      {
         return new WaveFileWriter(this.FilePath, this.WaveFormat);
      }

      public int Read(byte[] buffer, int offset, int count)
      {
         return isDisposed ? 0 : this.playWaveProvider.Read(buffer, offset, count);
      }

      /// <summary>
      /// In data is only recorded, while Out data is always queued for playback and recorded only
      /// when hasRecord is set. A count of zero or less is ignored.
      /// </summary>
      public void Write(byte[] buffer, int offset, int count, Mode mode)
      {
         if (count <= 0 || this.isDisposed)
            return;

         switch (mode)
         {
            case Mode.In:
               if (this.hasRecord)
               {
                  this.recordInWaveProvider.Value.AddSamples(buffer, offset, count);
                  this.MixToFile();
               }
               break;
            case Mode.Out:
               this.playWaveProvider.AddSamples(buffer, offset, count);
               if (this.hasRecord)
               {
                  this.recordOutWaveProvider.Value.AddSamples(buffer, offset, count);
                  this.MixToFile();
               }
               break;
         }
      }

      private void MixToFile()
      {
         // The mixer reads the same number of samples from both buffers, so the smaller backlog
         // sets the size. With 1600 bytes In and 800 bytes Out it asks for 200 floats, which uses
         // 400 bytes (200 16-bit samples) from each buffer.
         int bufferSize = Math.Min(this.recordInWaveProvider.Value.BufferedBytes, this.recordOutWaveProvider.Value.BufferedBytes) / 4;
         if (bufferSize > 0)
         {
            float[] buffer = new float[bufferSize];
            int read = this.mixer.Value.Read(buffer, 0, bufferSize);
            this.writer.Value.WriteSamples(buffer, 0, read);
         }
      }

      private string GetFileName(string callNumber)
      {
         // The Records folder under the storage path is created on first use.
         var fileDirectory = Path.Combine(ProductIdentifiers.StorageFilePath, VoiceFolder);

         if (!Directory.Exists(fileDirectory))
         {
            Directory.CreateDirectory(fileDirectory);
         }

         // The name is a timestamp in the form yyyy_MM_dd_HH_mm_ss, an underscore, and the call
         // number with each '+' turned into '_', so "+123" ends in "__123.wav".
         var fileName = Path.Combine(fileDirectory, string.Format("{0}_{1}.wav", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss"), callNumber.Replace('+', '_')));
         return fileName;
      }

      /// <summary>
      /// Път до файла на записа
      /// </summary>
      public string FilePath
      {
         get
         {
            // The name is taken once and cached, and the writer opens this same file, so the path
            // kept with the call names the recording.
            if (string.IsNullOrEmpty(filePath))
               filePath = this.GetFileName(this.callNumber);

            return filePath;
         }
      }
      #region IDisposable Members

      public void Dispose()
      {
         if (!this.isDisposed)
         {
            // The flag is set first so that any later Read or Write stops at once. The writer is
            // disposed only if it was created, so a call that was never recorded leaves no file.
            this.isDisposed = true;
            if (this.writer.IsValueCreated)
               this.writer.Value.Dispose();
         }
      }

      public WaveFormat WaveFormat
      {
         get
         {
            // Built on first use, which happens inside the constructor through
            // CreateBufferedWaveProvider. Every buffer and the file share this format.
            if (waveFormat == null)
               waveFormat = new WaveFormat(8000, 16, 1);

            return waveFormat;
         }
      }
      #endregion
   }
}
