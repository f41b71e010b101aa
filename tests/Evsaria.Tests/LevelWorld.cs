// Level fixture: StartLevel() places what a level's scene holds (Level, GameCamera, BallSpawner, TopMarker,
// a PinContainer of PinRound/PinBlock spots, the HudGui panels) and runs the game to ShowingBoard with a ball.
using System;
using System.Collections.Generic;
using UnityEngine;
using Evsaria;
using Lanviria;
using Xunit;

public abstract class LevelWorld : World
{
    protected Level m_Level;
    protected GameCamera m_GameCamera;
    protected BallSpawner m_BallSpawner;
    protected PinContainer m_PinContainer;
    protected List<Pin> m_Pins = new List<Pin>();
    protected HudGui m_HudGui;

    protected Game game { get { return Game.instance; } }
    protected Ball ball { get { return Game.instance.ball; } }

    /// <summary>
    /// Loads the first scene, logs a guest in (login), runs beforeLevel, enters sceneName as the journey
    /// would, places the level's objects with pinCount pin spots 2 units apart above the spawner at (0, 0)
    /// and, with play, calls Play(). Without play no frame has run: set the placed objects' fields, then Play().
    /// </summary>
    protected Game StartLevel(int pinCount = 4, int startingBallCount = 3, bool login = true, bool play = true,
        Action beforeLevel = null, string sceneName = "Level001", string journeyNodeName = "level1")
    {
        // A test's further level is entered from the journey, with the first scene still loaded.
        if (UnityEngine.Object.FindObjectOfType(typeof(Main)) == null)
        {
            LoadFirstScene();
        }
        if (login)
        {
            Main.instance.user.LogIn();
            RunUntil(() => Main.instance.user.isFullyLoggedIn);
        }
        RunUntil(() => GlobalConfig.instance.areLevelSpecOverridesReady);
        if (beforeLevel != null)
        {
            beforeLevel();
        }
        Main.instance.loadedSceneName = sceneName;
        Main.instance.loadedJourneyNodeName = journeyNodeName;
        Application.LoadLevel(sceneName);
        Frames(1);

        m_BallSpawner = Place<BallSpawner>();
        m_GameCamera = Place<GameCamera>();
        m_GameCamera.gameObject.tag = "MainCamera";
        m_GameCamera.gameObject.AddComponent<Camera>().orthographicSize = 8f;
        m_GameCamera.transform.position = new Vector3(0f, 0f, -10f);
        ((Component)GetField(m_GameCamera, "m_BallSpawnCamera")).gameObject.AddComponent<Camera>();
        Place<TopMarker>().transform.position = new Vector3(0f, 2f * pinCount + 6f, 0f);

        m_PinContainer = Place<PinContainer>();
        for (int i = 0; i < pinCount; i++)
        {
            Pin pin = i % 2 == 0 ? (Pin)Place<PinRound>() : Place<PinBlock>();
            if (pin is PinRound)
            {
                pin.gameObject.AddComponent<CircleCollider2D>();
            }
            else
            {
                pin.gameObject.AddComponent<BoxCollider2D>();
            }
            // A spot holds no spec or shell until the level's distribution gives it a style.
            UnityEngine.Object.DestroyImmediate(pin.pinSpec.gameObject);
            UnityEngine.Object.DestroyImmediate(pin.pinShellSpec.gameObject);
            pin.gameObject.layer = LayerMask.NameToLayer("Pin");
            pin.transform.parent = m_PinContainer.transform;
            pin.transform.position = new Vector3(0f, 2f * (i + 1), 0f);
            m_Pins.Add(pin);
        }

        m_Level = Place<Level>();
        SetField(m_Level, "m_StartingBallCount", startingBallCount);
        SetField(m_Level, "m_IsShowPlayButtonOnMission", true);

        m_HudGui = Place<HudGui>();
        foreach (System.Reflection.FieldInfo field in typeof(HudGui).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
        {
            if (typeof(MonoBehaviour).IsAssignableFrom(field.FieldType))
            {
                PlacePart(m_HudGui, field.Name);
            }
        }
        ((UICamera)GetField(m_HudGui, "m_GuiCamera")).gameObject.AddComponent<Camera>();
        // The panels' prefab fields hold the prefab of the effect class they create.
        object scoring = GetField(m_HudGui, "m_HudGuiScoring");
        SetField(m_HudGui, "m_PrefabHudGuiFtuePinValues", Resources.Load("HudGuiFtuePinValues"));
        SetField(GetField(m_HudGui, "m_HudGuiGameOver"), "m_PrefabHudGuiEffectExitReward", Resources.Load("HudGuiEffectExitReward"));
        SetField(scoring, "m_PrefabHudGuiEffectPoints", Resources.Load("HudGuiEffectPoints"));
        SetField(scoring, "m_PrefabHudGuiEffectFreeBall", Resources.Load("HudGuiEffectFreeBall"));
        SetField(scoring, "m_PrefabHudGuiEffectRequirementGreenPin", Resources.Load("HudGuiEffectRequirement"));
        SetField(scoring, "m_PrefabHudGuiEffectAllPinsCollectedBonus", Resources.Load("HudGuiEffectAllPinsCollectedBonus"));
        SetField(scoring, "m_PrefabHudGuiEffectGoalPinsCollectedBonus", Resources.Load("HudGuiEffectGoalPinsCollectedBonus"));
        HudGuiScoringMeterStar[] stars = new HudGuiScoringMeterStar[3];
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i] = Place<HudGuiScoringMeterStar>();
            stars[i].transform.parent = ((Component)scoring).transform;
        }
        SetField(scoring, "m_MeterStars", stars);

        if (play)
        {
            Play();
        }
        return game;
    }

    /// <summary>The level's distribution gives amount spots the style before the blue ones, as its scene's list would.</summary>
    protected void AddSpecialPins(Pin.Style style, int amount)
    {
        SpecialPinEntry entry = new SpecialPinEntry();
        SetField(entry, "m_Style", style);
        SetField(entry, "m_Amount", amount);
        ((List<SpecialPinEntry>)GetField(m_Level, "m_SpecialPinAmounts")).Add(entry);
    }

    /// <summary>Runs to the mission, presses its play button and runs to ShowingBoard with a spawned ball.</summary>
    protected void Play()
    {
        Assert.True(RunUntil(() => Game.isInstanceValid && game.state == Game.State.ShowingMission));
        ((HudGuiMission)GetField(m_HudGui, "m_HudGuiMission")).OnPlayButtonClick(null);
        Assert.True(RunUntil(() => game.state == Game.State.ShowingBoard && ball != null));
    }

    /// <summary>A game-ending exit bucket, as the level's scene holds them (Bucket1..5).</summary>
    protected static CollectorBucket PlaceExit(int exitIndex, int exitTier, int score)
    {
        CollectorBucket bucket = Place<CollectorBucket>();
        bucket.name = "Bucket" + exitIndex;
        SetField(bucket, "m_IsGameEnder", true);
        SetField(bucket, "m_ExitIndex", exitIndex);
        SetField(bucket, "m_ExitTier", exitTier);
        SetField(bucket, "m_Score", score);
        return bucket;
    }

    /// <summary>Before the first frame: the game-over screen's score labels count with number animators, and
    /// it has its three stars, as its prefab holds them for the success tally.</summary>
    protected HudGuiGameOver PrepareGameOverTally()
    {
        HudGuiGameOver gameOver = (HudGuiGameOver)GetField(m_HudGui, "m_HudGuiGameOver");
        ((UILabel)GetField(gameOver, "m_SuccessFinalScoreLabel")).gameObject.AddComponent<NguiExtensionNumberAnimator>();
        ((UILabel)GetField(gameOver, "m_SuccessExitGateTotalScoreLabel")).gameObject.AddComponent<NguiExtensionNumberAnimator>();
        List<GameObject> starGobs = (List<GameObject>)GetField(gameOver, "m_SuccessStarGobs");
        for (int i = 0; i < 3; i++)
        {
            starGobs.Add(new GameObject("Star" + i));
        }
        return gameOver;
    }

    /// <summary>Puts a placed object of its class (with its own parts) where owner's field holds a blank placeholder.</summary>
    protected static Component PlacePart(Component owner, string fieldName)
    {
        Component blank = (Component)GetField(owner, fieldName);
        Type type = blank.GetType();
        GameObject gob = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(type.Name));
        gob.transform.parent = blank.transform.parent;
        UnityEngine.Object.DestroyImmediate(blank.gameObject);
        Component part = Array.Find(gob.GetComponentsInChildren<MonoBehaviour>(true), c => c.GetType() == type);
        SetField(owner, fieldName, part);
        return part;
    }
}
