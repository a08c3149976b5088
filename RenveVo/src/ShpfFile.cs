/*
 * Forwards each call to a ShpfWritter or a ShpfReader. The stream constructor creates only the
 * writer and the parameterless one creates neither, so the read members throw
 * NullReferenceException until LoadShpfFile runs.
 */
using System.Collections.Generic;
using System.IO;

namespace RenveVo {
  public class ShpfFile {
    private ShpfHeader _header;

    private ShpfWritter _shpfWritter;
    private ShpfReader _shpfReader;

    /// <summary>
    /// Null until WriteHeader or ReadHeader stores one.
    /// </summary>
    public ShpfHeader Header { get { return _header; } }

    public ShpfFile(Stream stream) {
      _shpfWritter = new ShpfWritter(stream);
    }

    public ShpfFile() {
    }

    public int TotalFrames {
      get { return _shpfReader.TotalFrames; }
    }

    public void LoadShpfFile(Stream stream) {
      _shpfReader = new ShpfReader(stream);
    }

    public void WriteHeader(ShpfHeader header) {
      _header = header;
      _shpfWritter.WriteHeader(header);
    }

    public ShpfHeader ReadHeader() {
      _header = _shpfReader.GetHeader();
      return _header;
    }

    public void WriteParameterList(List<ShpfChannelParameter> sfcp) {
      _shpfWritter.WriteParameterList(sfcp);
    }

    public List<ShpfChannelParameter> ReadParameterList() {
      return _shpfReader.ReadParameterList();
    }

    public void WriteDataFrame(float[] data) {
      _shpfWritter.WriteDataFrame(data);
    }

    public float[] ReadDataFrame() {
      return _shpfReader.ReadDataFrame();
    }

    /// <summary>
    /// Only UpdateHeader runs here; nothing closes or flushes the stream, which the caller still
    /// has to dispose.
    /// </summary>
    public void FinishWrite() {
      _shpfWritter.UpdateHeader();
    }
  }
}
