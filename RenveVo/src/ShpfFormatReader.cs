/*
 * Converts an Shpf file into per-channel float arrays and hands them to an HpfFormatWriter in one
 * call. Go reads the header and the channel parameters and checks that they agree. It then maps
 * each sample slot of a frame to its channel by ChannelWidth, reads every frame and appends each
 * value to its channel's list. Finally it copies the lists into jagged arrays for
 * WriteBufferJsonLite and calls EndWrite.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RenveVo {
  public static class ShpfConstants {
    internal const int FILE_SECTION_SIZE = 512;
    internal readonly static byte SHPF_FILE_TYPE = (byte)'Q';
    internal readonly static byte SHPF_PARAMETER_SECTION_TYPE = (byte)'R';
    internal readonly static byte SHPF_PARAMETER_TYPE = (byte)'S';
  }

  public static class ShpfFormatReader {
    public static void Go(FormatConverter parent, string inputfile1, FormatWriterBase writer) {
      // Exact type match: a subclass of HpfFormatWriter or any other writer makes Go return
      // without opening the file.
      if (writer.GetType().Equals(typeof(HpfFormatWriter))) {
        // Create the reader of the Shpf file.
        using (FileStream fs = new FileStream(inputfile1, FileMode.Open, FileAccess.Read)) {

        ShpfReader shpfFormatReader = new ShpfReader(fs);

        // Let the writer know that it's going to receive sensor data.
        ShpfHeader hpfHeader = shpfFormatReader.GetHeader();
        List<ShpfChannelParameter> paramList = shpfFormatReader.ReadParameterList();
        writer.StartWriteShpf(shpfFormatReader);

        // Read after the header and parameter list, and passed unchanged to WriteBufferJsonLite as
        // its sync time.
        int syncTime = shpfFormatReader.LastAvailableTime;

        // Each parameter record must describe one header channel; a mismatch throws before any
        // frame is read.
        if (hpfHeader.ChannelNum != paramList.Count) {
          throw new ShpfException("Shpf file invalid");
        }

        if (hpfHeader.SampleNumPerFrame < 0) {
          throw new ShpfException("Shpf file invalid");
        }

        // Slot-to-channel map: widths 2 and 1 give [0, 0, 1], so a frame's third value goes to
        // channel 1. Slots past the summed widths stay 0 but are never used, because the frame
        // check below caps reads at arrayIndex.
        int[] channelArray = new int[hpfHeader.SampleNumPerFrame];

        int arrayIndex = 0;
        List<List<float>> dataList = new List<List<float>>();
        for (int i = 0; i < paramList.Count; i++) {
          List<float> channelData = new List<float>();
          dataList.Add(channelData);
          for (int j = 0; j < paramList[i].ChannelWidth; j++) {
            if (arrayIndex >= channelArray.Length) {
              throw new ShpfException("Shpf file invalid");
            }
            channelArray[arrayIndex] = i;
            arrayIndex++;
          }
        }

        for (int i = 0; i < shpfFormatReader.TotalFrames; i++) {
          float[] frameData = shpfFormatReader.ReadDataFrame();
          // A frame may be shorter than the summed widths and then fills only the leading slots; a
          // longer frame would reach unmapped slots, so it throws.
          if (frameData.Length > arrayIndex) {
            throw new ShpfException("Shpf file invalid");
          }
          for (int j = 0; j < frameData.Length; j++) {
            dataList[channelArray[j]].Add(frameData[j]);
          }
        }

        // Channel lists can differ in length when frames are short, so each array is sized to its
        // own list.
        float[][] arrayedData = new float[paramList.Count][];

        for (int i = 0; i < dataList.Count; i++) {
          List<float> list = dataList[i];
          arrayedData[i] = new float[list.Count];
          for (int j = 0; j < list.Count; j++) {
            arrayedData[i][j] = list[j];
          }
        }

        // Write the sensor data.
        writer.WriteBufferJsonLite(arrayedData, syncTime);


        writer.EndWrite();
        }

        return;
      }
    }
  }
}
