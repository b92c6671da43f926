/*
 * Holds one argument description parsed from a positional array of strings and renders it back as
 * braced text, which equality and hashing both use. The symbol kind text becomes combined
 * SymbolType flags by matching enum member names, and the version number decides whether the
 * dimension field is read.
 */
using System;
using System.Text;
using System.Reflection;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  public class RobArgument
  {
    private SymbolType _symbolType;

    /// <summary>
    /// Fields are read by fixed position through int.Parse and bool.Parse, so a missing or badly
    /// formatted entry throws out of the constructor; NDim stays 0 when version is below 2.
    /// </summary>
    internal RobArgument(string[] list, int version)
    {
      this.ArgNo = int.Parse(list[0]);
      this.Required = bool.Parse(list[1]);
      this.ArgName = list[2];
      this.DecData = bool.Parse(list[3]);
      this.ArgSym = list[4];
      this.DatValue = list[5];
      this.DatType = list[6];
      this.ObjType = this.GetSymbolType(list[7]);
      if (version >= 2)
        this.NDim = int.Parse(list[8]);
      this.Rcc = int.Parse(list[9]);
    }

    public int ArgNo { get; internal set; }

    public bool Required { get; internal set; }

    public string ArgName { get; internal set; }

    public bool DecData { get; internal set; }

    public string ArgSym { get; internal set; }

    public string DatValue { get; internal set; }

    public string DatType { get; internal set; }

    public SymbolType ObjType { get; internal set; }

    public int NDim { get; internal set; }

    public int Rcc { get; internal set; }

    /// <summary>
    /// Each static field of SymbolType, meaning each enum member, whose name occurs anywhere in the
    /// text, ignoring case, is ORed into _symbolType; the result builds on what that field already
    /// holds, which is zero on the first call.
    /// </summary>
    private SymbolType GetSymbolType(string objType)
    {
      FieldInfo[] fields = typeof (SymbolType).GetFields();
      foreach (FieldInfo fieldInfo in fields)
      {
        if ((fieldInfo.Attributes & FieldAttributes.Static) != 0 && objType.IndexOf(fieldInfo.Name, StringComparison.OrdinalIgnoreCase) != -1)
          this._symbolType |= (SymbolType) Enum.Parse(typeof (SymbolType), fieldInfo.Name, true);
      }
      return this._symbolType;
    }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append("{{");
      stringBuilder.Append(this.ArgNo.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.Required.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.ArgName.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.DecData.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.ArgSym.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.DatValue.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.DatType.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.ObjType.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.NDim.ToString());
      stringBuilder.Append("} {");
      stringBuilder.Append(this.Rcc.ToString());
      stringBuilder.Append("} {");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Two arguments are equal when their ToString texts match, which compares every property as
    /// text; GetHashCode uses the same text so that it agrees with this.
    /// </summary>
    public override bool Equals(object obj)
    {
      RobArgument robArgument = obj as RobArgument;
      return !(robArgument == null) && this.ToString().Equals(robArgument.ToString());
    }

    public override int GetHashCode()
    {
      return this.ToString().GetHashCode();
    }
  }
}
