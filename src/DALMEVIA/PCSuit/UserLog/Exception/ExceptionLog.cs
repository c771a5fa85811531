/*
 * A user log record carrying an exception's message and trace text, both given to the constructor,
 * and reported under the name ExceptionLog.
 */
using System;
using PCSuitLibary.UserLog;
using DALMEVIA.PCSuit.Model;

namespace DALMEVIA.PCSuit.UserLog.Exception
{
   public class ExceptionLog: UserLogBase
    {
       public string message;

       public string trace;
       
       public override string GetClassName()
       {
            return "ExceptionLog";
       }

       public ExceptionLog(string message, string trace)
       {
           this.message = message;
           this.trace = trace;
       }
    }
}
