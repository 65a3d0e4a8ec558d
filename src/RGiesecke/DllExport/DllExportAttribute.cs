/*
 * Declares the attribute that marks a method as a native export, carrying its export name and
 * calling convention; the class stores these two values and has no other behaviour.
 */
namespace RGiesecke.DllExport
{
  using System;
  using System.Runtime.InteropServices;

  [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
  internal class DllExportAttribute : Attribute
  {
    private string m_ExportName;

    private CallingConvention m_CallingConvention;

    public DllExportAttribute()
    {
    }

    /// <summary>
    /// The name-only form defaults the convention to StdCall, the same value the exports in GUI
    /// pass explicitly.
    /// </summary>
    public DllExportAttribute(string exportName)
      : this(exportName, global::System.Runtime.InteropServices.CallingConvention.StdCall)
    {
    }

    public DllExportAttribute(string exportName, CallingConvention callingConvention)
    {
      ExportName = exportName;
      CallingConvention = callingConvention;
    }

    public CallingConvention CallingConvention
    {
      get
      {
        return m_CallingConvention;
      }
      set
      {
        m_CallingConvention = value;
      }
    }

    public string ExportName
    {
      get
      {
        return m_ExportName;
      }
      set
      {
        m_ExportName = value;
      }
    }
  }
}
