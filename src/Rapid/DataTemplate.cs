/*
 * Builds a RAPID data template from a string whose part before the first '#' holds three integers
 * and whose second part describes the data argument. The name, value, locality and symbol type
 * properties all read and write that single argument.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid
{
public class DataTemplate : Template
{
public int numArgs;
public int mark;
public int last;
private List<DataTemplateArgument> _dataTemplateArguments = new List<DataTemplateArgument>();

internal DataTemplate (string dataType, string template)
{
string[] args;
MatchCollection collection;
int i;
args = template.Split ('#');
// "1 5 9#..." gives numArgs 1, mark 5 and last 9. Fewer than three numbers makes the collection
// indexing throw.
collection = Regex.Matches (args[0].Trim (), "\\d+");
this.numArgs = int.Parse (collection[0].Value);
this.mark = int.Parse (collection[1].Value);
this.last = int.Parse (collection[2].Value);
// Every iteration parses the same args[1] text. A numArgs of 0 leaves the list empty, so reading
// the name afterwards throws. The check for more than one argument runs only after the list is
// built.
for (i = 0; (i < this.numArgs); i = (i + 1)) {
// extract data args 
this._dataTemplateArguments.Add (new DataTemplateArgument (dataType, args[1]));
}
// set name 
this._name = this._dataTemplateArguments[0].Name;
if ((this.numArgs > 1)) {
throw new System.Exception ("Number of DataTemplateArguments is greater than 1!");
}
}

public override string Name {
get {
return this._dataTemplateArguments[0].Name;
}

set {
this._dataTemplateArguments[0].Name = value;
// The base name is updated too, so Template's name stays in step with the argument.
base.Name = value;
}

}

public string Value {
get {
return this._dataTemplateArguments[0].Value;
}

set {
this._dataTemplateArguments[0].Value = value;
}

}

public bool Local {
get {
return this._dataTemplateArguments[0].Local;
}

set {
this._dataTemplateArguments[0].Local = value;
}

}

public SymbolType SymbolType {
get {
return this._dataTemplateArguments[0].SymbolType;
}

set {
this._dataTemplateArguments[0].SymbolType = value;
}

}

public override string ToString ()
{
return this._dataTemplateArguments[0].ToString ();
}
}
}
