/*
 * Links auscultation sounds to simulator parameters and manikin response features.
 * AuscultationSoundInfo reads the preset names for heart, both lungs and bowel, plus the
 * blood-pressure gap and Korotkoff volume, from an ISimulatorParameters instance.
 * AuscultationLocationMetadata is a fixed table from each listening location to its area, its
 * sound and volume parameters and its response value. AuscultationAreaMetadata chooses, for an
 * area and a manikin, which parameter pair to use by trying three tables from most to least
 * specific and taking the first whose required features that manikin has.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using static Zalrevel.ScenarioFileLib.Enumerations;

using SimulatorApi;
using Zalrevel.ManikinCapabilitiesHelper;
using Zalrevel.ManikinCapabilitiesLib.Enumerations;

namespace SimulatorService.Sound
{
    /// <summary>
    /// Holds the auscultation presets read at one moment; the setters are private, so values come
    /// from FromParameters or keep their defaults.
    /// </summary>
    public class AuscultationSoundInfo
    {
        public string HeartPresetName { get; private set; }
        public string LeftLungPresetName { get; private set; }
        public string RightLungPresetName { get; private set; }
        public string BowelPresetName { get; private set; }
        public bool AuscultationGap { get; private set; }
        /// <summary>
        /// Korotkoff volume as stored in the parameters, or 0 when that parameter is not present.
        /// </summary>
        public int KorotkoffVolume { get; private set; }

        internal static AuscultationSoundInfo FromParameters(ISimulatorParameters parameters)
        {
            // The four preset names are read without a check, while the gap and Korotkoff values
            // are guarded by Contains, so a parameter set lacking them yields false and 0. For
            // example, with no BloodPressureKorotkoffVolume entry, KorotkoffVolume is 0 and
            // ReadInt is never called for it.
            return new AuscultationSoundInfo()
            {
                HeartPresetName = parameters.ReadString(ParameterName.AuscultationHeartPresetName),
                LeftLungPresetName = parameters.ReadString(ParameterName.AuscultationLungLeftPresetName),
                RightLungPresetName = parameters.ReadString(ParameterName.AuscultationLungRightPresetName),
                BowelPresetName = parameters.ReadString(ParameterName.AuscultationBowelPresetName),
                AuscultationGap = (parameters.Contains(ParameterName.BloodPressureAuscultationGap) && parameters.ReadBool(ParameterName.BloodPressureAuscultationGap)),
                KorotkoffVolume = (parameters.Contains(ParameterName.BloodPressureKorotkoffVolume) ? parameters.ReadInt(ParameterName.BloodPressureKorotkoffVolume) : 0)
            };
        }
    }

    /// <summary>
    /// Fixed per-location lookup that ties each AuscultationLocation to the area it belongs to, the
    /// parameter holding its sound, the parameter holding its volume percent, and the
    /// AllResponsesEnum value paired with it.
    /// </summary>
    internal class AuscultationLocationMetadata
    {
        public AuscultationArea Area { get; }
        public ParameterName Parameter { get; }
        public ParameterName VolumeParameter { get; }
        /// <summary>
        /// Response value for this single location, as opposed to the area-wide values kept in
        /// AuscultationAreaMetadata.
        /// </summary>
        public AllResponsesEnum ResponseEnumValue { get; }

        /// <summary>
        /// The collection initializer adds entries one by one, so a repeated key throws while the
        /// type is first initialized and makes every later use of the class fail. Whole-area
        /// entries such as WholeHeart, BowelWhole and the anterior and posterior whole-lung entries
        /// sit beside the sub-locations, each with its own sound and volume parameters. Any
        /// location not listed here can only reach the exception in For.
        /// </summary>
        private static readonly Dictionary<AuscultationLocation, AuscultationLocationMetadata> Map =
            new Dictionary<AuscultationLocation, AuscultationLocationMetadata>()
            {
                {
                    AuscultationLocation.AorticHeart,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Heart,
                        ParameterName.AuscultationHeartAortic,
                        ParameterName.AuscultationHeartAorticVolumePercent,
                        AllResponsesEnum.R_HEART_SOUNDS_OPEN_AORTIC_SELECT)
                },
                {
                    AuscultationLocation.PulmonaryHeart,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Heart,
                        ParameterName.AuscultationHeartPulmonary,
                        ParameterName.AuscultationHeartPulmonaryVolumePercent,
                        AllResponsesEnum.R_HEART_SOUNDS_OPEN_PULMONARY_SELECT)
                },
                {
                    AuscultationLocation.TricuspidHeart,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Heart,
                        ParameterName.AuscultationHeartTricuspid,
                        ParameterName.AuscultationHeartTricuspidVolumePercent,
                        AllResponsesEnum.R_HEART_SOUNDS_OPEN_TRICUSPID_SELECT)
                },
                {
                    AuscultationLocation.MitralHeart,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Heart,
                        ParameterName.AuscultationHeartMitral,
                        ParameterName.AuscultationHeartMitralVolumePercent,
                        AllResponsesEnum.R_HEART_SOUNDS_OPEN_MITRAL_SELECT)
                },
                {
                    AuscultationLocation.WholeHeart,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Heart,
                        ParameterName.AuscultationHeartWhole,
                        ParameterName.AuscultationHeartWholeVolumePercent,
                        AllResponsesEnum.R_HEART_SOUNDS_OPEN_WHOLE_SELECT)
                },
                {
                    AuscultationLocation.BowelWhole,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Bowel,
                        ParameterName.AuscultationBowelWhole,
                        ParameterName.AuscultationBowelWholeVolumePercent,
                        AllResponsesEnum.R_BOWEL_SOUNDS_OPEN_WHOLE_SELECT)
                },
                {
                    AuscultationLocation.LeftUpperBowel,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Bowel,
                        ParameterName.AuscultationBowelLeftUpper,
                        ParameterName.AuscultationBowelLeftUpperVolumePercent,
                        AllResponsesEnum.R_BOWEL_SOUNDS_OPEN_LUQ_SELECT)
                },
                {
                    AuscultationLocation.LeftLowerBowel,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Bowel,
                        ParameterName.AuscultationBowelLeftLower,
                        ParameterName.AuscultationBowelLeftLowerVolumePercent,
                        AllResponsesEnum.R_BOWEL_SOUNDS_OPEN_LLQ_SELECT)
                },
                {
                    AuscultationLocation.RightUpperBowel,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Bowel,
                        ParameterName.AuscultationBowelRightUpper,
                        ParameterName.AuscultationBowelRightUpperVolumePercent,
                        AllResponsesEnum.R_BOWEL_SOUNDS_OPEN_RUQ_SELECT)
                },
                {
                    AuscultationLocation.RightLowerBowel,
                    new AuscultationLocationMetadata(
                        AuscultationArea.Bowel,
                        ParameterName.AuscultationBowelRightLower,
                        ParameterName.AuscultationBowelRightLowerVolumePercent,
                        AllResponsesEnum.R_BOWEL_SOUNDS_OPEN_RLQ_SELECT)
                },
                {
                    AuscultationLocation.RightUpperLobeAnteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.RightLung,
                        ParameterName.AuscultationLungRightAnteriorUpper,
                        ParameterName.AuscultationLungRightAnteriorUpperVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_UPPER_SELECT_RIGHT)
                },
                {
                    AuscultationLocation.RightMiddleLobeAnteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.RightLung,
                        ParameterName.AuscultationLungRightAnteriorMiddle,
                        ParameterName.AuscultationLungRightAnteriorMiddleVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_MIDDLE_SELECT_RIGHT)
                },
                {
                    AuscultationLocation.RightUpperLobePosteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.RightLung,
                        ParameterName.AuscultationLungRightPosteriorUpper,
                        ParameterName.AuscultationLungRightPosteriorUpperVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_POST_UPPER_SELECT_RIGHT)
                },
                {
                    AuscultationLocation.RightLowerLobePosteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.RightLung,
                        ParameterName.AuscultationLungRightPosteriorLower,
                        ParameterName.AuscultationLungRightPosteriorLowerVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_POST_LOWER_SELECT_RIGHT)
                },
                {
                    AuscultationLocation.RightLowerLobeAnteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.RightLung,
                        ParameterName.AuscultationLungRightAnteriorLower,
                        ParameterName.AuscultationLungRightAnteriorLowerVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_LOWER_SELECT_RIGHT)
                },
                {
                    AuscultationLocation.RightAnteriorLung,
                    new AuscultationLocationMetadata(
                        AuscultationArea.RightLung,
                        ParameterName.AuscultationLungRightAnteriorWhole,
                        ParameterName.AuscultationLungRightAnteriorWholeVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_WHOLE_SELECT_RIGHT)
                },
                {
                    AuscultationLocation.RightPosteriorLung,
                    new AuscultationLocationMetadata(
                        AuscultationArea.RightLung,
                        ParameterName.AuscultationLungRightPosteriorWhole,
                        ParameterName.AuscultationLungRightPosteriorWholeVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_POST_WHOLE_SELECT_RIGHT)
                },
                {
                    AuscultationLocation.LeftUpperLobeAnteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.LeftLung,
                        ParameterName.AuscultationLungLeftAnteriorUpper,
                        ParameterName.AuscultationLungLeftAnteriorUpperVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_UPPER_SELECT_LEFT)
                },
                {
                    AuscultationLocation.LeftUpperLobePosteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.LeftLung,
                        ParameterName.AuscultationLungLeftPosteriorUpper,
                        ParameterName.AuscultationLungLeftPosteriorUpperVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_POST_UPPER_SELECT_LEFT)
                },
                {
                    AuscultationLocation.LeftLowerLobePosteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.LeftLung,
                        ParameterName.AuscultationLungLeftPosteriorLower,
                        ParameterName.AuscultationLungLeftPosteriorLowerVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_POST_LOWER_SELECT_LEFT)
                },
                {
                    AuscultationLocation.LeftLowerLobeAnteriorLungs,
                    new AuscultationLocationMetadata(
                        AuscultationArea.LeftLung,
                        ParameterName.AuscultationLungLeftAnteriorLower,
                        ParameterName.AuscultationLungLeftAnteriorLowerVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_LOWER_SELECT_LEFT)
                },
                {
                    AuscultationLocation.LeftAnteriorLung,
                    new AuscultationLocationMetadata(
                        AuscultationArea.LeftLung,
                        ParameterName.AuscultationLungLeftAnteriorWhole,
                        ParameterName.AuscultationLungLeftAnteriorWholeVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_WHOLE_SELECT_LEFT)
                },
                {
                    AuscultationLocation.LeftPosteriorLung,
                    new AuscultationLocationMetadata(
                        AuscultationArea.LeftLung,
                        ParameterName.AuscultationLungLeftPosteriorWhole,
                        ParameterName.AuscultationLungLeftPosteriorWholeVolumePercent,
                        AllResponsesEnum.R_LUNG_SOUNDS_OPEN_POST_WHOLE_SELECT_LEFT)
                },
            };

        /// <summary>
        /// Looks the location up in Map; for example For(MitralHeart) returns area Heart with
        /// AuscultationHeartMitral, AuscultationHeartMitralVolumePercent and
        /// R_HEART_SOUNDS_OPEN_MITRAL_SELECT.
        /// </summary>
        internal static AuscultationLocationMetadata For(AuscultationLocation sound)
        {
            if (Map.TryGetValue(sound, out var value))
                return value;

            // Reached for any value without a Map entry, including integers cast to the enum that
            // match no member; the exception carries the value that failed.
            throw new ArgumentOutOfRangeException(paramName: nameof(sound), actualValue: sound, message: "No metadata defined for this value.");
        }

        /// <summary>
        /// Private, so the only instances are the ones built in Map; they are shared by every
        /// caller and cannot change, since all properties are getter-only.
        /// </summary>
        private AuscultationLocationMetadata(
            AuscultationArea area,
            ParameterName parameter,
            ParameterName volume,
            AllResponsesEnum response)
        {
            Area = area;
            Parameter = parameter;
            VolumeParameter = volume;
            ResponseEnumValue = response;
        }
    }

    /// <summary>
    /// Resolves an auscultation area to the parameter that sets its sound and the parameter for its
    /// volume, picking among alternative parameter layouts by which response features a given
    /// manikin supports.
    /// </summary>
    internal class AuscultationAreaMetadata
    {
        /// <summary>
        /// Maps, declared further down, lists this dictionary and the two below; static field
        /// initializers run in textual order, so Maps must stay after all three or it would hold
        /// nulls. This table is used when the manikin supports selecting a preset for the whole
        /// area.
        /// </summary>
        private static readonly Dictionary<AuscultationArea, AuscultationAreaMetadata> PresetMap = new Dictionary<AuscultationArea, AuscultationAreaMetadata>()
        {
            {
                AuscultationArea.Bowel,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationBowelPresetName,
                    ParameterName.AuscultationBowelWholeVolumePercent,
                    new[] { AllResponsesEnum.R_BOWEL_SOUNDS_SELECT_PRESET })
            },
            {
                AuscultationArea.Heart,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationHeartPresetName,
                    ParameterName.AuscultationHeartWholeVolumePercent,
                    new[] { AllResponsesEnum.R_HEART_SOUNDS_SELECT_PRESET })
            },
            {
                AuscultationArea.LeftLung,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationLungLeftPresetName,
                    ParameterName.AuscultationLungLeftWholeVolumePercent,
                    new[] { AllResponsesEnum.R_LUNG_SOUNDS_SELECT_PRESET_LEFT })
            },
            {
                AuscultationArea.RightLung,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationLungRightPresetName,
                    ParameterName.AuscultationLungRightWholeVolumePercent,
                    new[] { AllResponsesEnum.R_LUNG_SOUNDS_SELECT_PRESET_RIGHT })
            },
        };

        /// <summary>
        /// Fallback table: here PresetParameter is the whole-area sound parameter rather than a
        /// preset name. The volume parameter for each area is the same in all three tables, so only
        /// the sound parameter and the required features depend on which table matches.
        /// </summary>
        private static readonly Dictionary<AuscultationArea, AuscultationAreaMetadata> WholeAreaMap = new Dictionary<AuscultationArea, AuscultationAreaMetadata>()
        {
            {
                AuscultationArea.Bowel,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationBowelWhole,
                    ParameterName.AuscultationBowelWholeVolumePercent,
                    new[] { AllResponsesEnum.R_BOWEL_SOUNDS_OPEN_WHOLE_SELECT })
            },
            {
                AuscultationArea.Heart,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationHeartWhole,
                    ParameterName.AuscultationHeartWholeVolumePercent,
                    new[] { AllResponsesEnum.R_HEART_SOUNDS_OPEN_WHOLE_SELECT })
            },
            {
                AuscultationArea.LeftLung,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationLungLeftWhole,
                    ParameterName.AuscultationLungLeftWholeVolumePercent,
                    new[] { AllResponsesEnum.R_LUNG_SOUNDS_OPEN_WHOLE_SELECT_LEFT })
            },
            {
                AuscultationArea.RightLung,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationLungRightWhole,
                    ParameterName.AuscultationLungRightWholeVolumePercent,
                    new[] { AllResponsesEnum.R_LUNG_SOUNDS_OPEN_WHOLE_SELECT_RIGHT })
            },
        };

        /// <summary>
        /// Only the lungs have an entry here, and it requires both the anterior and the posterior
        /// whole-lung features; heart and bowel lookups find nothing and move on to the next table.
        /// </summary>
        private static readonly Dictionary<AuscultationArea, AuscultationAreaMetadata> SpecialSubGroupingsMap = new Dictionary<AuscultationArea, AuscultationAreaMetadata>()
        {
            {
                AuscultationArea.LeftLung,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationLungLeftWhole,
                    ParameterName.AuscultationLungLeftWholeVolumePercent,
                    new[] { AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_WHOLE_SELECT_LEFT, AllResponsesEnum.R_LUNG_SOUNDS_OPEN_POST_WHOLE_SELECT_LEFT })
            },
            {
                AuscultationArea.RightLung,
                new AuscultationAreaMetadata(
                    ParameterName.AuscultationLungRightWhole,
                    ParameterName.AuscultationLungRightWholeVolumePercent,
                    new[] { AllResponsesEnum.R_LUNG_SOUNDS_OPEN_ANT_WHOLE_SELECT_RIGHT, AllResponsesEnum.R_LUNG_SOUNDS_OPEN_POST_WHOLE_SELECT_RIGHT })
            },
        };

        /// <summary>
        /// Example: for LeftLung on a manikin with both anterior and posterior whole-lung left
        /// features, the first table matches and gives AuscultationLungLeftWhole. Lacking either
        /// one, the preset table is tried and needs R_LUNG_SOUNDS_SELECT_PRESET_LEFT; lacking that,
        /// the whole-area table needs R_LUNG_SOUNDS_OPEN_WHOLE_SELECT_LEFT, and if that is missing
        /// too the method throws.
        /// </summary>
        internal static AuscultationAreaMetadata For(AuscultationArea area, ManikinNameEnum manikin)
        {
            // Capabilities are fetched once per call and then used for every feature test below.
            var caps = ManikinCapabilitiesModel.get();

            // Order comes from Maps: special sub-groupings first, then presets, then whole areas,
            // so the first table that fits wins even if a later one would fit as well.
            foreach (var map in Maps)
            {
                // A table without this area is skipped instead of ending the search.
                if (!map.TryGetValue(area, out var info))
                    continue;

                // Every listed feature must be present for this manikin. Each array shown has one
                // or two entries; an empty array would make All true and match any manikin.
                if (info.PresetEnumValues.All(enumValue => caps.HasFeature(enumValue, manikin)))
                    return info;
            }

            // Reached only when no table has an entry for this area whose features the manikin all
            // has.
            throw new ArgumentOutOfRangeException($"Unable to find a setting for area {area}");
        }

        /// <summary>
        /// Either a preset-name parameter or a whole-area sound parameter, depending on which table
        /// matched.
        /// </summary>
        public ParameterName PresetParameter { get; }
        public ParameterName VolumeParameter { get; }
        /// <summary>
        /// Features the manikin must all support before For will return this entry.
        /// </summary>
        public AllResponsesEnum[] PresetEnumValues { get; }

        /// <summary>
        /// Private, so instances exist only inside the three static tables.
        /// </summary>
        private AuscultationAreaMetadata(ParameterName presetParameter, ParameterName volumeParameter, AllResponsesEnum[] presetEnums)
        {
            PresetParameter = presetParameter;
            VolumeParameter = volumeParameter;
            PresetEnumValues = presetEnums;
        }

        // Dictionaries to lookup the information, going from the most specific (necessary for multiqualified lung areas),
        private static readonly List<Dictionary<AuscultationArea, AuscultationAreaMetadata>> Maps = new List<Dictionary<AuscultationArea, AuscultationAreaMetadata>>()
        {
            SpecialSubGroupingsMap,
            PresetMap,
            WholeAreaMap,
        };
    }
}
