/*
 * Static logger that formats a message and suppresses consecutive identical messages by counting
 * them. What passes the subsystem filter goes to Trace, the console and an optional stream, as
 * selected by the Mode flags. The public path and the stream output share one lock, and C# locks
 * are reentrant, so WriteLine can call InternalWriteLine while already holding it.
 */
using System;
using System.Text;
using System.IO;

namespace Jalvador.HMI.Support {
public static class JalvadorLogger {


   [Flags]
   public enum LoggingMode : byte {
      None=0,
      DebugOutput=0x01, //Does not work on WinCE.
      Console=0x02
   }

   public static LoggingMode Mode = (LoggingMode.DebugOutput | LoggingMode.Console);

   public const int LOGGING_OFF = 0x00;
   public const int LOG_COMMS   = 0x01;
   public const int LOG_ZIP     = 0x02;
   public const int LOG_TGD     = 0x04;
   public const int LOG_EXCEPTION=0x04;
   public const int LOG_SETUP   = 0x08;
   public const int LOG_POLLING = 0x10;

   public static int log_subsystem = LOGGING_OFF;

   private static void InternalWriteLine(int subsystem, string message)
   {
      // A message passes only if every bit of its subsystem is enabled in log_subsystem. Subsystem
      // 0 always passes; with log_subsystem 0x01, a 0x03 message is dropped because bit 0x02 is
      // off.
      if ((subsystem & log_subsystem) == subsystem)
      {
         if ((Mode & LoggingMode.DebugOutput) == LoggingMode.DebugOutput)
         {
            System.Diagnostics.Trace.WriteLine(message);
         }

         if ((Mode & LoggingMode.Console) == LoggingMode.Console)
         {
            System.Console.WriteLine(message);
         }
         
         byte[] buff;
         lock (locker)
         {
            if (_outStream != null)
            {
               try
               {
                  buff = System.Text.Encoding.UTF8.GetBytes(message);
                  // Written as UTF-8 plus CRLF, without flushing. A failing stream write goes to
                  // Trace and does not undo the Trace or console output above.
                  _outStream.Write(buff, 0, buff.Length);
                  _outStream.Write(eol, 0, eol.Length);
               }
               catch (Exception e)
               {
                  System.Diagnostics.Trace.WriteLine(e);
               }
            }
         }
      }
   }

   public static void WriteLine(int subsystem, string format, params object[] arg0)
   {
      try
      {
         string message;

         lock (locker)
         {
            message = String.Format(format, arg0);

        				// Repeats are counted on the formatted text alone, whatever the subsystem.
        				// The count is reported, at subsystem 0, only once a different message
        				// arrives.
        				if   (last_log_message == message)
            {
               last_log_message_repeat_count++;
            }
            else
            {
               if (last_log_message_repeat_count > 0)
               {
            				 InternalWriteLine(LOGGING_OFF, String.Format("Last message repeated {0} times", last_log_message_repeat_count));
                  last_log_message_repeat_count = 0;
               }
               InternalWriteLine(subsystem, message);
               last_log_message = message;
            }
         }
      }
      catch (Exception e)
      {
         System.Diagnostics.Trace.WriteLine(e);
      }
   }

   public static void WriteLine(int subsystem, Exception e)
   {
      while (e != null)
      {
         // Writes one message per level of the InnerException chain, outermost first, and each one
         // goes through the repeat check.
         WriteLine(subsystem, "{0}\n{1}", e.Message, e.StackTrace);
         e = e.InnerException;
      }
   }

   public static void WriteLine(string format, params object[] arg0)
   {
      WriteLine(LOGGING_OFF, format, arg0);
   }

   public static void WriteLine(Exception e)
   {
      WriteLine(LOGGING_OFF, e);
   }

   static string last_log_message = "";
   static uint last_log_message_repeat_count = 0;
   static object locker = new object();
   static byte[] eol = System.Text.Encoding.UTF8.GetBytes("\r\n");

   static private Stream _outStream = null;
   public static Stream OutStream {
      set
      {
         lock (locker)
         {
            // Setting null turns stream output off. The logger neither flushes nor closes the
            // stream it is given.
            _outStream = value;
         }
      }
      get
      {
         return _outStream;
      }
   }
}
}
