/*
 * Pairs a numeric radio id and an alias type with alias text, as four ordered fields.
 */
using System;
using CustomSerializer;

namespace TurboVUi
{
	public class ICURadioAlias
	{
		[FieldOrder(0)] public uint RadioId = 0;
		[FieldOrder(1)] public ICURadioAliasType Type = ICURadioAliasType.Private;
		[FieldOrder(2)] public string Alias = "";
		[FieldOrder(3)] public string Reserved = "";
	}
}
