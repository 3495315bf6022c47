/*
 * Declares command-line parameters for the region and language codes used for the device display
 * and for its tunes.
 */
using System.Globalization;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CydaZo.Configuration
{
    public class FirmwareConfiguration
    {
        [Parameter("region", Description = "Region code for display (1=EMEA/AU/NZ, 2=NA, 3=NA/Japan, 4=UK/APAC, 5=Korean, 6=EA/Oceania, 7=Global)")]
        public int Region { get; set; }

        [Parameter("lang", Description = "Language code for display (Windows Culture ID, e.g. 0x0409=English)")]
        [NumberStyle(NumberStyles.HexNumber)]
        public int LanguageCode { get; set; }

        [Parameter("tuneregion", Description = "Region code for tunes (1=EMEA/AU/NZ, 2=NA, 3=NA/Japan, 4=UK/APAC, 5=Korean, 6=EA/Oceania, 7=Global)")]
        public int TuneRegion { get; set; }

        /// <summary>
        /// Unlike lang, this parameter has no NumberStyle attribute and no description.
        /// </summary>
        [Parameter("tunelang")]
        public int TuneLanguageCode { get; set; }
    }
}
