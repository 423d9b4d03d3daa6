// Stand-in for Microsoft.JScript.Vsa.VsaEngine (JScript.NET scripts): the code item's source runs on the Jint JavaScript interpreter.
// Jint runs one piece of script at a time: a script function called from another thread (a message handler) waits
// until the script body, or another handler, has returned.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Jint;
using Jint.Runtime;
using Jint.Runtime.Interop;
using Microsoft.Vsa;

namespace Microsoft.JScript.Vsa
{
  public class VsaEngine : BaseVsaEngine
  {
    /// <summary>
    /// Stack trace of a script error, in the form JScript.NET gives it: "...in [moniker]/[item]:line N\r\n".
    /// </summary>
    private class ScriptException : Exception
    {
      private readonly string trace;

      public ScriptException(string message, string trace) : base(message) { this.trace = trace; }

      public override string StackTrace { get { return trace; } }
    }

    /// <summary>
    /// Converts as Jint does; a script function handed over as a delegate runs under the engine's lock.
    /// </summary>
    private class LockingTypeConverter : DefaultTypeConverter
    {
      private readonly Engine engine;

      public LockingTypeConverter(Engine engine) : base(engine) { this.engine = engine; }

      public override bool TryConvert(object value, Type type, IFormatProvider formatProvider, out object converted)
      {
        if (!base.TryConvert(value, type, formatProvider, out converted))
          return false;

        if (converted is Delegate function && value is Func<Jint.Native.JsValue, Jint.Native.JsValue[], Jint.Native.JsValue>)
        {
          ParameterExpression[] parameters = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
          Expression lockObject = Expression.Constant(engine);
          converted = Expression.Lambda(type, Expression.Block(
            Expression.Call(typeof(Monitor).GetMethod("Enter", new[] { typeof(object) }), lockObject),
            Expression.TryFinally(Expression.Invoke(Expression.Constant(function), parameters), Expression.Call(typeof(Monitor).GetMethod("Exit"), lockObject))),
            parameters).Compile();
        }
        return true;
      }
    }

    private Prepared<Acornima.Ast.Script> script;

    public override bool Compile()
    {
      try
      {
        script = Engine.PrepareScript(CodeItem.SourceText);
        return true;
      }
      catch (ScriptPreparationException e) when (e.InnerException is Acornima.ParseErrorException)
      {
        Acornima.ParseErrorException parseError = (Acornima.ParseErrorException)e.InnerException;
        ReportError(parseError.LineNumber, parseError.Description);
        return false;
      }
    }

    public override void Run()
    {
      // Reference items are loaded from their path, or by their simple name when no such file exists.
      Assembly[] refs = items.Where(i => i.Type == VsaItemType.Reference).Select(i => LoadReference(i.AssemblyName)).ToArray();
      Engine engine = new Engine(o => o.AllowClr(refs).CatchClrExceptions().SetTypeConverter(e => new LockingTypeConverter(e)));

      // As in JScript.NET, the namespaces of the referenced assemblies are reachable by their full names.
      foreach (string root in refs.SelectMany(a => a.GetExportedTypes()).Select(t => (t.Namespace ?? "").Split('.')[0]).Distinct())
      {
        if (root != "" && root != "System")
          engine.SetValue(root, new NamespaceReference(engine, root));
      }

      foreach (Item global in items.Where(i => i.Type == VsaItemType.AppGlobal))
        engine.SetValue(global.Name, Site.GetGlobalInstance(global.Name));

      IsRunning = true;

      try
      {
        lock (engine)
          engine.Execute(script);
      }
      catch (JavaScriptException e)
      {
        string where = RootMoniker + "/" + CodeItem.Name + ":line " + e.Location.Start.Line;
        throw new VsaException(e.Message, new ScriptException(e.Message, "   at Global Code() in " + where + "\r\n"));
      }
    }

    private static Assembly LoadReference(string name)
    {
      if (File.Exists(name))
        return Assembly.LoadFrom(name);

      name = name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1);
      return Assembly.Load(Path.GetFileNameWithoutExtension(name));
    }
  }
}
