/*
 * Mirrors a structured variable as a tree of components so that each field can be read or written
 * as text. The root is built from a Variable and the data type that the variable points to. Each
 * member of that type becomes a child, built recursively from the type table, and every descendant
 * keeps a reference to the root. Reading Value joins the leaf texts into bracketed lists. Writing
 * splits such a list by position and then, through the root, writes the whole rebuilt text back to
 * the owning Variable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DRAVEVIO.Robotics.Paint.Logging;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  public class RecordVariable
  {
    /// <summary>
    /// Each step is guarded and logged separately, so a failed type lookup leaves the record as a
    /// leaf with no components, whose text comes straight from the owner's value.
    /// </summary>
    internal RecordVariable(Rapid rapid, Variable owner)
    {
      this.m_strName = owner.Name;
      this.m_strValue = "";
      this.m_Rapid = rapid;
      this.m_Owner = owner;
      this.m_strType = owner.Type;
      this.m_TopReference = null;
      this._items = new List<RecordVariable>();
      try
      {
        this.m_DataType = this.m_Rapid.GetDataType(owner._robSymbolDynamic.GetDataTypeUrl());
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      try
      {
        int count = this.m_DataType == null ? 0 : this.m_DataType.Count;
        for (int index = 0; index < count; ++index)
        {
          // Components whose key or type name is empty are skipped. The root passes itself as the
          // top reference and children forward that same root, so a write at any depth notifies
          // the root.
          string key = this.m_DataType[index];
          if (!string.IsNullOrEmpty(key))
          {
            string name = this.m_DataType[key].Name;
            if (!string.IsNullOrEmpty(name))
            {
              this._items.Add(new RecordVariable(rapid, this, key, name));
            }
          }
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      try
      {
        this.SetValue(owner.Value);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    /// <summary>
    /// Nested records have no owner and so never write back on their own; the type is resolved by
    /// name in the type table and each member recurses.
    /// </summary>
    internal RecordVariable(Rapid rapid, RecordVariable topReference, string name, string type)
    {
      this.m_strValue = "";
      this.m_Rapid = rapid;
      this.m_strType = type;
      this.m_strName = name;
      this.m_TopReference = topReference;
      this._items = new List<RecordVariable>();
      try
      {
        this.m_DataType = this.m_Rapid.DataTypes[this.m_strType];
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      try
      {
        int count = this.m_DataType == null ? 0 : this.m_DataType.Count;
        for (int index = 0; index < count; ++index)
        {
          string key = this.m_DataType[index];
          this._items.Add(new RecordVariable(rapid, topReference, key, this.m_DataType[key].Name));
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
    }

    public virtual string Type => this.m_strType;

    public string Name => this.m_strName;

    public int Elements => this.m_DataType == null ? 0 : this.m_DataType.Count;

    /// <summary>
    /// Case-insensitive match that returns the first component with that name, or null if none
    /// matches.
    /// </summary>
    public RecordVariable this[string name]
    {
      get
      {
        if (this._items == null)
          return null;
        foreach (RecordVariable recordVariable in this._items)
        {
          if (recordVariable.Name.ToLower() == name.ToLower())
            return recordVariable;
        }
        return null;
      }
    }

    public RecordVariable this[int index]
    {
      get
      {
        if (this._items == null)
          return null;
        // Indexes out of range return null instead of throwing.
        return index < this._items.Count && index >= 0 ? this._items[index] : null;
      }
    }

    public virtual string Value
    {
      get
      {
        // A leaf returns its stored text; a record rebuilds its text from its children, e.g.
        // children "1" and "[2, 3]" give "[1, [2, 3]]".
        if (this._items.Count == 0)
          return this.m_strValue;
        StringBuilder stringBuilder = new StringBuilder("[");
        for (int index = 0; index < this._items.Count; ++index)
        {
          if (index > 0)
            stringBuilder.Append(", ");
          stringBuilder.Append(this._items[index].Value);
        }
        stringBuilder.Append("]");
        return stringBuilder.ToString();
      }
      set
      {
        this.SetValue(value);
        // The root is notified after the local update so that it can push its whole joined text to
        // the owning Variable; a root has no top reference and notifies itself.
        if (this.m_TopReference != null)
          this.m_TopReference.ValueChanged();
        else
          this.ValueChanged();
      }
    }

    /// <summary>
    /// Splits one level of a bracketed list at commas outside nested brackets and quotes; text that
    /// is not wrapped in brackets comes back as a single element, and "[]" gives an empty list.
    /// </summary>
    public static List<string> SplitValue(string text)
    {
      List<string> stringList = new List<string>();
      if (text.Length < 2 || text[0] != '[' || text[text.Length - 1] != ']')
      {
        stringList.Add(text);
        return stringList;
      }
      text = text.Substring(1, text.Length - 2);
      while (text.Length > 0)
      {
        int depth = 0;
        bool inQuotes = false;
        for (int index = 0; index < text.Length; ++index)
        {
          if (text[index] == ',' && !inQuotes && depth < 1)
          {
            // Example: [1, [2, 3], "a,b"] yields 1, [2, 3] and "a,b"; after each cut, index is set
            // to -1 so the scan restarts at the front of the remaining text.
            stringList.Add(text.Substring(0, index).Trim());
            text = text.Substring(index, text.Length - index);
            if (text[0] == ',')
              text = text.Substring(1);
            index = -1;
          }
          else if (text[index] == '[' && !inQuotes)
            ++depth;
          else if (text[index] == ']' && !inQuotes)
            --depth;
          else if (text[index] == '"')
            inQuotes = !inQuotes;
        }
        // Whatever follows the last top-level comma becomes the final element.
        if (text.Length > 0)
        {
          if (text[0] == ',')
            text = text.Substring(1);
          stringList.Add(text.Trim());
          text = string.Empty;
        }
      }
      return stringList;
    }

    private void ValueChanged()
    {
      if (this.m_Owner == null)
        return;
      this.m_Owner.Value = this.Value;
    }

    /// <summary>
    /// Elements are assigned by position up to the shorter of the two lists, so with two components
    /// "[1, 2, 3]" sets 1 and 2 and drops 3; no notification is raised here.
    /// </summary>
    private void SetValue(string value)
    {
      if (this._items.Count == 0)
      {
        this.m_strValue = value;
      }
      else
      {
        List<string> stringList = RecordVariable.SplitValue(value);
        for (int index = 0; index < this._items.Count && index < stringList.Count; ++index)
          this._items[index].SetValue(stringList[index]);
      }
    }

    private Rapid m_Rapid;
    private Variable m_Owner;
    private string m_strType;
    private string m_strName;
    private DataType m_DataType;
    internal RecordVariable m_TopReference;
    private List<RecordVariable> _items;
    private string m_strValue;
  }
}
