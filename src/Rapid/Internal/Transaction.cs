/*
 * Holds one text edit as an immutable record: the range it applies to, the replacement text, the
 * replace mode and a change count. All four values are fixed at construction.
 */
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Rapid.Internal
{
internal class Transaction
{
private readonly long _changeCount;
private readonly TextRange _textRange;
private readonly RobReplaceMode _replaceMode;
private readonly string _text;

internal Transaction (TextRange textRange, string text, RobReplaceMode replaceMode, long changeCount)
{
this._replaceMode = replaceMode;
// The change count is stored as given and never updated.
this._changeCount = changeCount;
this._textRange = textRange;
this._text = text;
}

public RobReplaceMode ReplaceMode {
get {
return this._replaceMode;
}
}

public TextRange Range {
get {
return this._textRange;
}
}

public string Text {
get {
return this._text;
}
}

public long ChangeCount {
get {
return this._changeCount;
}
}
}
}
