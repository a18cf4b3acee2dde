/*
 * Preset that adds a channels file path, defaulting to Default.chx under the application
 * directory's settings folder.
 */
using System;

namespace EldeTra.Configuration
{
    public class PresetInstrumentAhlbornAlmemoX : PresetInstrumentBase
    {
        public string ChannelsFilePath { get; set; } = DRASATIX.WPF.Tools.Environment.Directories.ApplicationDirectory + @"\settings\Presets\Ahlborn\AlmemoX\Channels\Default.chx";
    }
}
