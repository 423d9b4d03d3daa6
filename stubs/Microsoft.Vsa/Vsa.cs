// Stand-in for Microsoft.Vsa (the VSA script-hosting interfaces), which these machines do not have: only what EVTARIX.ZScript uses.
using System;
using System.Collections.Generic;

namespace Microsoft.Vsa
{
  public enum VsaItemType { Reference, AppGlobal, Code }

  public enum VsaItemFlag { None }

  public enum VsaError { ItemNotFound }

  public class VsaException : Exception
  {
    public VsaException(string message) : base(message) { }
    /// <summary>
    /// The error code is dropped here, while the Microsoft.Vsa VsaException keeps it in its
    /// ErrorCode property.
    /// </summary>
    public VsaException(VsaError error, string message) : base(message) { }
    public VsaException(string message, Exception innerException) : base(message, innerException) { }
  }

  public interface IVsaError
  {
    int Line { get; }
    string Description { get; }
  }

  public interface IVsaSite
  {
    object GetGlobalInstance(string name);
    bool OnCompilerError(IVsaError error);
  }

  public interface IVsaItem { }

  public interface IVsaCodeItem : IVsaItem
  {
    string SourceText { get; set; }
  }

  public interface IVsaReferenceItem : IVsaItem
  {
    string AssemblyName { get; set; }
  }

  public interface IVsaGlobalItem : IVsaItem { }

  public interface IVsaItems
  {
    IVsaItem CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag);
  }

  public interface IVsaEngine
  {
    string RootMoniker { get; set; }
    IVsaSite Site { get; set; }
    string RootNamespace { get; set; }
    bool GenerateDebugInfo { get; set; }
    IVsaItems Items { get; }
    bool IsRunning { get; }
    void InitNew();
    void RevokeCache();
    bool Compile();
    void Run();
    void Reset();
    void Close();
  }

  /// <summary>
  /// What both engines share: the item list, the properties and the error report to the site.
  /// </summary>
  public abstract class BaseVsaEngine : IVsaEngine, IVsaItems
  {
    protected class Item : IVsaCodeItem, IVsaReferenceItem, IVsaGlobalItem
    {
      public string Name;
      public VsaItemType Type;
      public string SourceText { get; set; }
      public string AssemblyName { get; set; }
    }

    private class Error : IVsaError
    {
      public int Line { get; set; }
      public string Description { get; set; }
    }

    protected readonly List<Item> items = new List<Item>();

    public string RootMoniker { get; set; }
    public IVsaSite Site { get; set; }
    public string RootNamespace { get; set; }
    /// <summary>
    /// Stored but read by nothing in this stub; in the Microsoft.Vsa engines it turns on generation
    /// of debug information.
    /// </summary>
    public bool GenerateDebugInfo { get; set; }
    public IVsaItems Items { get { return this; } }
    public bool IsRunning { get; protected set; }

    public void InitNew() { items.Clear(); }

    // Nothing is cached between runs, so there is nothing to revoke.
    public void RevokeCache() { }

    public abstract bool Compile();
    public abstract void Run();

    public virtual void Reset() { IsRunning = false; }

    public void Close() { Reset(); items.Clear(); }

    public IVsaItem CreateItem(string name, VsaItemType itemType, VsaItemFlag itemFlag)
    {
      Item item = new Item { Name = name, Type = itemType };
      items.Add(item);
      return item;
    }

    protected Item CodeItem { get { return items.Find(i => i.Type == VsaItemType.Code); } }

    protected bool ReportError(int line, string description)
    {
      return Site.OnCompilerError(new Error { Line = line, Description = description });
    }
  }
}
