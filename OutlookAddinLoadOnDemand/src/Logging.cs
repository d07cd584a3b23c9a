using System;
using System.IO;

namespace OutlookAddinLoadOnDemand
{
   class Logging
   {
      /// <summary>
      /// Appends one timestamped line to LogFile.txt in the application base directory; write
      /// failures are swallowed.
      /// </summary>
      public static void WriteInfoLog(string message)
      {
         StreamWriter sw = null;
         try
         {
            sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "LogFile.txt", true);
            // message must not be null, or Trim throws and nothing is written.
            sw.WriteLine(DateTime.Now.ToString() + " : " + message.Trim() + "; ");
         }
         catch
         { }
         finally
         {
            if (sw != null)
            {
               sw.Flush();
               sw.Close();
            }
         }
      }

      /// <summary>
      /// Logs the exception's source and message only; no stack trace is written.
      /// </summary>
      public static void WriteErrorLog(Exception ex)
      {
         StreamWriter sw = null;
         try
         {
            sw = new StreamWriter(AppDomain.CurrentDomain.BaseDirectory + "LogFile.txt", true);
            // A null Source or Message throws here and the entry is lost.
            sw.WriteLine(DateTime.Now.ToString() + " : " + ex.Source.ToString().Trim() + "; " + ex.Message.ToString().Trim());
         }
         catch
         { }
         finally
         {
            if (sw != null)
            {
               sw.Flush();
               sw.Close();
            }
         }
      }
   }
}
