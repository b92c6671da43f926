/*
 * Serializes the public fields of a value-type instance into a big-endian byte array using
 * reflection. The first pass over the fields sizes the buffer and the second writes each value,
 * both in the order GetFields returns them. Only byte, short, ushort, int and uint fields count,
 * and fields of any other type are skipped in both passes.
 */
using System;
using System.Reflection;
namespace DRAVEVIO.Robotics.Paint.Controller.IRC5.Messaging
{
internal class MemoryConverter
{
public static byte[] ToBytes (ValueType target)
{
Type type;
int count;
byte[] result;
int i;
FieldInfo[] fields;
int index;
FieldInfo[] fields1;
int idx;
short val;
ushort val_ushort;
int val_int;
uint val_uint;
type = target.GetType ();
count = 0;
fields = type.GetFields ();
// Sizing pass: one byte for byte, two for short and ushort, four for int and uint, so a struct
// with one byte, one short and one uint needs 7 bytes.
for (i = 0; i < fields.Length; i++) {
if (fields[i].FieldType == typeof(byte))
count++;
else if (fields[i].FieldType == typeof(short))
count += 2;
else if (fields[i].FieldType == typeof(ushort))
count += 2;
else if (fields[i].FieldType == typeof(int))
count += 4;
else if (fields[i].FieldType == typeof(uint))
count += 4;
}
result = new byte[count];
index = 0;
fields1 = type.GetFields ();
// Write pass: index advances by the same widths the sizing pass used, so it ends exactly at count.
for (idx = 0; idx < fields1.Length; idx++) {
if (fields1[idx].FieldType == typeof(byte)) {
result [index] = (byte)(fields1[idx].GetValue (target));
index++;
}
 else if (fields1[idx].FieldType == typeof(short)) {
val = (short)(fields1[idx].GetValue (target));
// The mask promotes val to long, so a negative short keeps its sign bits. For -2 (0xFFFE) this
// gives 0xFF then 0xFE, high byte first.
result [index] = (byte)((val & 65280L) >> 8);
result [index + 1] = (byte)(val & 255L);
index += 2;
}
 else if (fields1[idx].FieldType == typeof(ushort)) {
val_ushort = (ushort)(fields1[idx].GetValue (target));
result [index] = (byte)((val_ushort & 65280L) >> 8);
result [index + 1] = (byte)(val_ushort & 255L);
index += 2;
}
 else if (fields1[idx].FieldType == typeof(int)) {
val_int = (int)(fields1[idx].GetValue (target));
// For 0x01020304 the four bytes come out as 01, 02, 03, 04, most significant first.
result [index] = (byte)((val_int & 4278190080L) >> 24);
result [index + 1] = (byte)((val_int & 16711680L) >> 16);
result [index + 2] = (byte)((val_int & 65280L) >> 8);
result [index + 3] = (byte)(val_int & 255L);
index += 4;
}
 else if (fields1[idx].FieldType == typeof(uint)) {
val_uint = (uint)(fields1[idx].GetValue (target));
result [index] = (byte)((val_uint & 4278190080L) >> 24);
result [index + 1] = (byte)((val_uint & 16711680L) >> 16);
result [index + 2] = (byte)((val_uint & 65280L) >> 8);
result [index + 3] = (byte)(val_uint & 255L);
index += 4;
}
}
return result;
}
}
}
