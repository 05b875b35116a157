/*
 * Implements the Excel interop IName interface around a wrapped Name object, which
 * NamesWrapper.Item creates on each lookup by index or by text. Only Value, MacroType, Name,
 * RefersTo and Delete pass through to the wrapped name. The other members are plain properties
 * stored on the wrapper itself.
 */
using System;
using Microsoft.Office.Interop.Excel;
using ExRange = Microsoft.Office.Interop.Excel.Range;
using ExApp = Microsoft.Office.Interop.Excel.Application;

namespace AddinInterfaces.ExcelWrappers
{
  public class NameWrapper : Microsoft.Office.Interop.Excel.IName
  {
    private readonly Microsoft.Office.Interop.Excel.Name _name;

    public NameWrapper(Microsoft.Office.Interop.Excel.Name name)
    {
      _name = name;
    }

    /// <summary>
    /// These auto-properties keep their own values on the wrapper. Reading or setting them does not
    /// reach the workbook name, and the get-only ones keep their default values.
    /// </summary>
    public string ShortcutKey { get; set; }
    public string Value { get => _name.Value; set => _name.Value = value; }
    public bool Visible { get; set; }
    public string NameLocal { get; set; }
    public object RefersToLocal { get; set; }
    public object RefersToR1C1 { get; set; }
    public object RefersToR1C1Local { get; set; }
    public ExRange RefersToRange { get; }
    public string Comment { get; set; }
    public bool WorkbookParameter { get; set; }
    public bool ValidWorkbookParameter { get; }

    /// <inheritdoc />
    public XlXLMMacroType MacroType
    {
      get => _name.MacroType;
      set => _name.MacroType = value;
    }

    /// <inheritdoc />
    public string Name
    {
      get => _name.Name;
      set => _name.Name = value;
    }

    /// <inheritdoc />
    public object RefersTo
    {
      get => _name.RefersTo;
      set => _name.RefersTo = value;
    }

    /// <inheritdoc />
    public void Delete()
    {
      _name.Delete();
    }

    /// <summary>
    /// Application, Creator, Parent, _Default and Index are get-only and never assigned, so they
    /// stay null or zero.
    /// </summary>
    public ExApp Application { get; }
    public XlCreator Creator { get; }
    public object Parent { get; }
    public string _Default { get; }
    public int Index { get; }
    public string Category { get; set; }
    public string CategoryLocal { get; set; }
  }
}
