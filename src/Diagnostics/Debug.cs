/*
 * Static trace helpers: each Write and WriteLine overload forwards to its four-argument string
 * form, converting the owner object with ToString and passing a missing note as null, and those
 * two forms have empty bodies, so output is discarded.
 */
using System;
using System.Reflection;

namespace DRAVEVIO.Robotics.AW.Diagnostics
{
  /// <summary>
  /// Debug trace entry points; the output is currently discarded.
  /// </summary>
  public class Debug
  {
    /// <summary>
    /// Prefixes the calling assembly's name; with an exception it reports message and stack trace,
    /// otherwise a "Message from" line, and adds the note only when non-empty.
    /// </summary>
    private static string BuildDebugText(System.Exception exception, string obj, string method, string additional)
    {
      return exception != null ? "[" + Assembly.GetCallingAssembly().GetName().Name + "] Exception in " + obj + ":" + method + ". Message: " + exception.Message + ". Stack: " + exception.StackTrace + "." + (!string.IsNullOrEmpty(additional) ? " Additional: " + additional + "." : "") : "[" + Assembly.GetCallingAssembly().GetName().Name + "]. Message from " + obj + ":" + method + (!string.IsNullOrEmpty(additional) ? " Additional: " + additional + "." : "");
    }

    public static void Write(Exception exception, string obj, string method, string additional)
    {

    }

    public static void Write(Exception exception, string obj, string method)
    {
      Write(exception, obj, method, null);
    }

    public static void Write(Exception exception, object obj, string method, string additional)
    {
      // The object is converted with ToString before forwarding, so a null obj throws
      // NullReferenceException even though nothing is written.
      Write(exception, obj.ToString(), method, additional);
    }

    public static void Write(Exception exception, object obj, string method)
    {
      Write(exception, obj.ToString(), method, null);
    }

    public static void WriteLine(Exception exception, string obj, string method, string additional)
    {

    }

    public static void WriteLine(Exception exception, string obj, string method)
    {
      WriteLine(exception, obj, method, null);
    }

    public static void WriteLine(Exception exception, object obj, string method, string additional)
    {
      WriteLine(exception, obj.ToString(), method, additional);
    }

    public static void WriteLine(Exception exception, object obj, string method)
    {
      WriteLine(exception, obj.ToString(), method, null);
    }
  }
}
