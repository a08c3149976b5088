/*
 * Holds the server's TCP port numbers and sends one text command over the command connection: it
 * writes the command and a blank line, flushes, then reads a reply line and drops the line after
 * it. Without a connection it sends nothing and returns "Not connected.".
 */
using System;
using System.IO;

namespace WPFChart
{
    class DataComms
    {
        public const int CommandPort = 50040;

        public const int EmgPort = 50041;

        public const int AccPort = 50042;

        public const int ImuEmgDataPort = 50043;

        public const int ImuAuxDataPort = 50044;

        public static string SendCommand(bool connected, string command, StreamWriter commandWriter, StreamReader commandReader)
        {
            string result = "";
            if (connected)
            {
                commandWriter.WriteLine(command);
                commandWriter.WriteLine();
                commandWriter.Flush();

                result = commandReader.ReadLine();
                // Drops the blank line that ends each reply, so the next command's read starts at
                // its own reply.
                commandReader.ReadLine();
            }
            else
            {
                return "Not connected.";
            }

            return result;
        }
    }

    public class SDK_CMDS
    {
        public const String COMMAND_QUIT = "QUIT";
        public const String COMMAND_START = "START";
        public const String COMMAND_STOP = "STOP";
        public const String COMMAND_SENSOR_TYPE = "TYPE?";
        public const String RATE = "UPSAMPLE OFF";
        public const String OF_OFF = "ORIENTATION FILTER OFF";
    }
}
