/*
 * Declares a language-reload contract and three preset persistence choices, numbered 0 to 2.
 */
using EldeTra.API;
using EldeTra.Core;
using EldeTra.Properties;

namespace EldeTra.Configuration
{
	internal interface ILanguage
	{
		void LoadLanguageDependentValues();
	}

	public enum PresetPersitencyE
	{
		Latest = 0,
		SerialDefault = 1,
		InstrumentDefault = 2
	}
}
