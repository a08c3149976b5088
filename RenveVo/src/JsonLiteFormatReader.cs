using System.IO;

namespace RenveVo
{
    /// <summary>
    /// Converts a JSON-lite recording (see JsonLiteReader); like the .shpf reader, it hands the whole
    /// recording to the writer in one buffer.
    /// </summary>
    public static class JsonLiteFormatReader
    {
        public static void Go(FormatConverter parent, string inputfile, FormatWriterBase writer)
        {
            JsonLiteReader jlr;
            using (FileStream fs = new FileStream(inputfile, FileMode.Open, FileAccess.Read))
                jlr = new JsonLiteReader(fs);

            writer.StartWriteJsonLite(jlr);
            writer.WriteBufferJsonLite(jlr.Data, jlr.LastAvailableTime);
            writer.EndWrite();
            parent.DoProgress(100);
        }
    }
}
