/*
 * Builds a per-scene override of the pin-score star thresholds from a Parse object by reading
 * scene_name, psp_1_star and psp_3_star. A null object gives a null result. The values can only be
 * read through the properties after Create.
 */
using UnityEngine;
using Parse;
using Lanviria;

namespace Evsaria
{
    public class LevelSpecOverride
    {
        //-- Property ----------------------------------------//
        //
        public string sceneName
        {
            get { return m_SceneName; }
        }

        public float pinScorePercent1Star
        {
            get { return m_PinScorePercent1Star; }
        }

        public float pinScorePercent3Star
        {
            get { return m_PinScorePercent3Star; }
        }

        //-- Class Members -----------------------------------//
        //
        private string  m_SceneName;
        private float   m_PinScorePercent1Star;
        private float   m_PinScorePercent3Star;

        //-- Class Functions ---------------------------------//
        //
        public static LevelSpecOverride Create(ParseObject parseObject_)
        {
            LevelSpecOverride newLevelSpecOverride = null;
            if (null != parseObject_)
            {
                newLevelSpecOverride = new LevelSpecOverride();

                // Read in what we need
                parseObject_.TryGetValue<string>("scene_name", out newLevelSpecOverride.m_SceneName);

                // A missing or non-float threshold is logged with the scene name and set to -1.
                // Each threshold therefore holds either the stored value or -1, which marks it as
                // not supplied.
                if (!parseObject_.TryGetValue<float>("psp_1_star", out newLevelSpecOverride.m_PinScorePercent1Star))
                {
                    Helpers.LogWarning("LevelSpecOverride " + newLevelSpecOverride.m_SceneName + " has invalid 1 star data");
                    newLevelSpecOverride.m_PinScorePercent1Star = -1.0f;
                }
                if (!parseObject_.TryGetValue<float>("psp_3_star", out newLevelSpecOverride.m_PinScorePercent3Star))
                {
                    Helpers.LogWarning("LevelSpecOverride " + newLevelSpecOverride.m_SceneName + " has invalid 3 star data");
                    newLevelSpecOverride.m_PinScorePercent3Star = -1.0f;
                }
            }

            return newLevelSpecOverride;
        }
    }
}
