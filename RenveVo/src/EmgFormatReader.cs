/*
 * Converts a binary EMG recording that starts with the ASCII tag "DEMG" into whatever output the
 * given writer produces, reading samples chunk by chunk and reporting progress to the parent
 * converter. A 16-bit version field picks the layout. Versions 1 and 2 share a short fixed header.
 * Version 3 skips several blocks and then reads a header for each channel that carries scaling
 * values. For every known version the writer gets one start call, one buffer per chunk, then
 * EndWrite.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace RenveVo
{
  public static class EmgFormatReader
  {
    public static void Go(FormatConverter parent, string inputfile, FormatWriterBase writer)
    {
      Type fwtype = writer.GetType();

      BinaryReader r = new BinaryReader(File.Open(inputfile, FileMode.Open, FileAccess.Read, FileShare.Read));

      // 0
      if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "DEMG")
      {
        // A wrong tag closes the file and returns without touching the writer.
        r.Close();
        return;
      }

      // 4
      ushort version = r.ReadUInt16();

      if (version == 1 || version == 2)
      {
        ushort numChannels = r.ReadUInt16();
        uint rate = r.ReadUInt32();
        uint frames = r.ReadUInt32();
        // Frame and sample counts are later cast to int, so larger values are rejected here.
        if (frames > int.MaxValue)
          throw new InvalidDataException();
        // Version 1 stores 32-bit floats and version 2 stores unsigned 16-bit integers.
        int sampleSize = version == 1 ? 4 : 2;

        string[] names = new string[numChannels];
        for (int i = 0; i < numChannels; i++)
          names[i] = "Ch" + (i + 1).ToString();

        int galvanometer = 0;
        int sensor_max = 0;
        int sensor_min = 0;

        // Three single bytes follow the frame count, in this order, and feed the version 2
        // scaling.
        galvanometer = r.ReadByte();
        sensor_min = r.ReadByte();
        sensor_max = r.ReadByte();

        if (fwtype.Equals(typeof(CsvFormatWriter)))
        {
          writer.StartWriteEmgToCsv(names, (int)rate, (int)frames);
        }
        else
        {
          writer.StartWrite(names, (int)rate, (int)frames);
        }

        // The inner loop advances start to end, so each pass covers the frames from start up to
        // end.
        for (int start = 0; start < frames;)
        {
          int end = Math.Min(start + FormatWriterBase.kChunkSize, (int)frames);
          // A truncated file throws here before a chunk is read, so the writer never gets a
          // partial buffer; for example, 3 channels of version 2 over 100 frames need 600 bytes.
          EnsureAvailable(r, (long)(end - start) * numChannels * sampleSize);

          // Samples are interleaved by frame in the file and are split here into one array per
          // channel.
          float[][] temp = new float[numChannels][];
          for (int i = 0; i < numChannels; i++)
            temp[i] = new float[end - start];

          int count = 0;
          for (; start < end; start++)
          {
            for (int chan = 0; chan < numChannels; chan++)
            {
              if (version == 1) // 32 bit float
              {
                temp[chan][count] = r.ReadSingle();
              }
              else if (version == 2)
              {
                // Example: raw 1024, galvanometer 10, min 0, max 10 gives 1024/1024=1, times 10 is
                // 10, minus 5 is 5, and divided by 1000 is 0.005.
                temp[chan][count] = (float)(r.ReadUInt16() / Math.Pow(2, galvanometer) * (sensor_max - sensor_min) - 5) / 1000.0f;
              }
            }
            count++;
          }

          // The MAT writer gets its own buffer method; every other writer gets WriteBuffer.
          if (fwtype.Equals(typeof(CsvFormatWriter)))
          {
            writer.WriteBuffer(temp);
          }
          else if (fwtype.Equals(typeof(MatFormatWriter)))
          {
            writer.WriteBuffer_CsvToMat(temp);
          }
          else
          {
            writer.WriteBuffer(temp);
          }

          start = end;
          parent.DoProgress((int)(100.0 * start / frames));
        }
        writer.EndWrite();

      }
      else if (version == 3)
      {
        // In version 3, a fixed 289-byte block follows the version field.
        r.BaseStream.Seek(289, SeekOrigin.Current);

        uint numChannels = r.ReadUInt32();
        uint count = r.ReadUInt32();
        if (count > int.MaxValue)
          throw new InvalidDataException();
        r.ReadUInt32();
        double EMGRate = r.ReadDouble();
        r.BaseStream.Seek(32, SeekOrigin.Current);
        // A length-prefixed block is skipped whole.
        uint lenc = r.ReadUInt32();
        r.BaseStream.Seek(lenc, SeekOrigin.Current);

        // each channel header holds at least three lengths and six doubles
        EnsureAvailable(r, (long)numChannels * 60);
        string[] labels = new string[numChannels];
        double[] units = new double[numChannels];
        double[] minVolt = new double[numChannels];
        double[] maxVolt = new double[numChannels];
        // Each channel header holds a skipped uint32, a length-prefixed name, a length-prefixed
        // type and six doubles, of which only units, minVolt and maxVolt are kept.
        for (int i = 0; i < numChannels; i++)
        {
          r.ReadUInt32();
          lenc = r.ReadUInt32();
          EnsureAvailable(r, lenc);

          string name = Encoding.ASCII.GetString(r.ReadBytes((int)lenc));

          lenc = r.ReadUInt32();
          EnsureAvailable(r, lenc);
          string type = Encoding.ASCII.GetString(r.ReadBytes((int)lenc));
          // For example, type "EMG" and name "L1" give "EMG (L1)".
          labels[i] = type + " (" + name + ")";
          units[i] = r.ReadDouble();
          double minRange = r.ReadDouble();
          minVolt[i] = r.ReadDouble();
          maxVolt[i] = r.ReadDouble();
          double maxRange = r.ReadDouble();
          r.ReadDouble();
        }

        if (fwtype.Equals(typeof(CsvFormatWriter)))
          writer.StartWriteEmgToCsv(labels, (int)EMGRate, (int)count);
        else
          writer.StartWrite(labels, (int)EMGRate, (int)count);

        for (int start = 0; start < count;)
        {
          int end = Math.Min(start + FormatWriterBase.kChunkSize, (int)count);
          EnsureAvailable(r, (long)(end - start) * numChannels * 2);

          float[][] temp = new float[numChannels][];
          for (int i = 0; i < numChannels; i++)
            temp[i] = new float[end - start];

          int k = 0;
          for (; start < end; start++)
          {
            for (int chan = 0; chan < numChannels; chan++)
            {
              // Example: raw 100, minVolt 0.5, maxVolt 10, units 2 gives (50-10)/2=20.
              temp[chan][k] = (float)((r.ReadInt16() * minVolt[chan] - maxVolt[chan]) / units[chan]);
            }
            k++;
          }

          if (fwtype.Equals(typeof(MatFormatWriter)))
            writer.WriteBuffer_CsvToMat(temp);
          else
            writer.WriteBuffer(temp);

          start = end;
          parent.DoProgress((int)(100.0 * start / count));
        }

        writer.EndWrite();
      }
      // Unknown versions reach this point without any writer calls.
      r.Close();
    }

    /// <summary>
    /// Throws when the byte count is negative or larger than what remains between the position and
    /// the stream length.
    /// </summary>
    private static void EnsureAvailable(BinaryReader r, long bytes)
    {
      if (bytes < 0 || bytes > r.BaseStream.Length - r.BaseStream.Position)
        throw new EndOfStreamException();
    }
  }
}
