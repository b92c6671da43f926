/*
 * Holds one parsed object description built from a positional string array: a text range made of
 * two positions, object and expression kinds, a list number and length, and a data type name.
 */
using System.Text;

namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
  public class RobObject
  {
    internal RobObject(string[] fields)
    {
      // Any parse or index failure prints each incoming field on its own line to the console, or a
      // note when the array is null, then rethrows the original exception so that the caller still
      // sees it.
      try
      {
          this.TextRange = new TextRange(new TextPosition(int.Parse(fields[0]), int.Parse(fields[1])), new TextPosition(int.Parse(fields[2]), int.Parse(fields[3])));
        // Integer codes are cast to the enums without range checks, so an unknown code is kept as
        // a raw value.
        this.ObjectType = (RobObjectType) int.Parse(fields[4]);
        this.ListNumber = int.Parse(fields[5]);
        this.ListLength = int.Parse(fields[6]);
        this.DataType = fields[7];
        this.ExpType = (RobExpType) int.Parse(fields[8]);
      }
      catch (System.Exception)
      {
        if (fields != null)
        {
          var sb = new StringBuilder();
          foreach (var s in fields)
            sb.AppendLine(s);
          System.Console.WriteLine(sb.ToString());

        }
        else { System.Console.WriteLine("fields == null"); }
        throw;
      }
    }

    public TextRange TextRange { get; internal set; }

    public RobObjectType ObjectType { get; internal set; }

    public string DataType { get; internal set; }

    public int ListNumber { get; internal set; }

    public int ListLength { get; internal set; }

    public RobExpType ExpType { get; internal set; }

    public override string ToString()
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append(this.TextRange.ToString());
      stringBuilder.Append(" ");
      stringBuilder.Append(this.ObjectType.ToString());
      stringBuilder.Append(" ");
      stringBuilder.Append(this.ListNumber.ToString());
      stringBuilder.Append(" ");
      stringBuilder.Append(this.ListLength.ToString());
      stringBuilder.Append(" ");
      stringBuilder.Append(this.DataType);
      stringBuilder.Append(" ");
      stringBuilder.Append(this.ExpType.ToString());
      return stringBuilder.ToString();
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Equality considers only the text range and the object type; list number, list length, data
    /// type and expression kind are ignored.
    /// </summary>
    public override bool Equals(object obj)
    {
      RobObject robObject = obj as RobObject;
      return !(robObject == null) && this.TextRange.Equals(robObject.TextRange) && this.ObjectType == robObject.ObjectType;
    }
  }
}
