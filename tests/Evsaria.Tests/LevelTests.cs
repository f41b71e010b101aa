// Jobs in a level (issue 8): board, ball, slingshot, pins, buckets, powerups, death.
using System;
using System.Collections.Generic;
using UnityEngine;
using Evsaria;
using Lanviria;
using Xunit;

/// <summary>
/// Each test drives a level through the LevelWorld base, in the same way for every test. It feeds
/// the engine's messages, touches and keys in directly, advances frames, and checks the game state,
/// the ball and the events raised.
/// </summary>
public class LevelTests : LevelWorld
{
    [Fact]
    public void LevelLoadsDistributesPinsAndSpawnsBall()
    {
        // The handlers append in the order the events fire, so the assertion below checks that the
        // mission shows before the board.
        List<string> states = new List<string>();
        Game.GameEventHandler<EventArgs> mission = a => states.Add("Mission");
        Game.GameEventHandler<EventArgs> board = a => states.Add("Board");
        // These are static events, so a handler left attached would keep firing in later tests;
        // the finally block detaches both.
        Game.ShowingMissionEvent += mission;
        Game.ShowingBoardEvent += board;
        try
        {
            // With play false the special pin can be set before the level runs. beforeLevel puts 2
            // balls in the inventory before the level starts.
            StartLevel(pinCount: 4, startingBallCount: 3, play: false,
                beforeLevel: () => Main.instance.user.inventory.AddInventoryItem("ball", 2));
            AddSpecialPins(Pin.Style.Green, 1);
            Play();

            Assert.Equal(new[] { "Mission", "Board" }, states);
            Assert.Equal(m_BallSpawner.transform.position, ball.transform.position);
            // 3 starting balls plus the 2 from the inventory, less the one already spawned, leaves
            // 4.
            Assert.Equal(3 + 2 - 1, game.remainingBallsCount);
            int left;
            // The inventory entry is still present after the level takes the balls, but its
            // quantity is 0.
            Assert.True(Main.instance.user.inventory.TryGetInventoryItemQuantity("ball", out left));
            Assert.Equal(0, left);
            Assert.Single(m_Pins, p => p.style == Pin.Style.Green);
            // The 4 pins split into the one green pin and 3 blue pins, each with a positive score.
            Assert.Equal(3, m_Pins.FindAll(p => p.style == Pin.Style.Blue && p.pinSpec.score > 0).Count);
            ScoringSpec spec = m_Level.scoringSpec;
            Assert.Equal(0.3f, spec.starScoringThresholdPercentages[0]);
            // The third threshold is the 0.8 share of the max pin score, truncated by the int
            // cast. For example, a max of 253 gives 202.4, which becomes 202.
            Assert.Equal((int)(spec.maxPossiblePinScore * 0.8f), spec.starThresholds[2]);
        }
        finally
        {
            Game.ShowingMissionEvent -= mission;
            Game.ShowingBoardEvent -= board;
        }
    }

    [Fact]
    public void SlingshotCapturesPullsAndLaunchesBall()
    {
        StartLevel();
        Slingshot sling = Place<Slingshot>();
        // The slingshot sits 1 unit below the origin; the wall and held-position numbers further
        // down are measured from this y of -1.
        sling.transform.position = new Vector3(0f, -1f, 0f);
        Frames(30);
        SlingshotStage[] stages = (SlingshotStage[])GetField(sling, "m_Stages");
        // The ball gets a contact from every collider under the first stage's centre chain link,
        // as the engine would send it. This is what puts the ball in range.
        foreach (Collider2D link in stages[0].chainColliders[1].GetComponentsInChildren<Collider2D>())
        {
            Contact(ball.collider2D, link);
        }
        Assert.True(ball.isInSlingshotRange);

        // Pulled straight down past the max: the ball is held at the pull point, one radius above it.
        Vector3 start = ball.transform.position;
        // The pull is 6 units straight down, which the next assertions show is beyond maxPullDist.
        Vector3 pull = start + new Vector3(0f, -6f, 0f);
        Touch(start, TouchPhase.Began);
        Assert.Same(sling, ball.capturerToy);
        Assert.True(ball.rigidbody2D.isKinematic);
        Touch(pull, TouchPhase.Moved);
        Assert.Equal(sling.maxPullDist, sling.pullDist);
        // The radius terms cancel, so held is -1.9 - maxPullDist. With a max of 3, the ball rests
        // at y -4.9.
        float held = -1f - (ball.radius + 0.9f) - sling.maxPullDist + ball.radius;
        Assert.Equal(held, ball.transform.position.y, 3);
        // A wall between the origin and the pull point stops the pull there.
        GameObject wall = new GameObject("Wall");
        wall.AddComponent<BoxCollider2D>().size = new Vector2(4f, 1f);
        // The 1-unit-high box is centred at y -3.5, so its top edge is at y -3. The ball stops one
        // radius above that edge.
        wall.transform.position = new Vector3(0f, -3.5f, 0f);
        Touch(pull, TouchPhase.Moved);
        Assert.Equal(-3f + ball.radius, ball.transform.position.y, 3);
        Touch(pull, TouchPhase.Ended);

        // The pull is clamped to the max, so the ball leaves straight up at the max shot speed.
        Assert.False(ball.isCaptured);
        Assert.False(ball.rigidbody2D.isKinematic);
        // Releasing at the clamped max pull gives exactly 40 straight up, with no sideways part.
        Assert.Equal(new Vector2(0f, 40f), ball.rigidbody2D.velocity);
        // The launch swaps stages: stage 1 is shown and stage 0 is hidden.
        Assert.True(stages[1].gameObject.activeSelf && !stages[0].gameObject.activeSelf);
    }

    [Fact]
    public void TriggerableSlingshotStaysOffAboveItsLaunchedBall()
    {
        StartLevel();
        SlingshotTriggerable sling = Place<SlingshotTriggerable>();
        sling.transform.position = new Vector3(0f, -1f, 0f);
        Frames(1);
        BoxCollider2D center = ((SlingshotStage[])GetField(sling, "m_Stages"))[0].chainColliders[1];
        // Before any launch, the centre link's collider is on.
        Assert.True(center.enabled);
        foreach (Collider2D link in center.GetComponentsInChildren<Collider2D>())
        {
            Contact(ball.collider2D, link);
        }
        Vector3 start = ball.transform.position;
        Touch(start, TouchPhase.Began);
        Touch(start + new Vector3(0f, -6f, 0f), TouchPhase.Ended);
        // Calling with no touches clears the input, so the frames that follow see no held finger.
        Input.SetTouches();
        Assert.False(ball.isCaptured);

        // The launched ball flies up past it: it stays off until the ball has dropped below it again.
        ball.transform.position = new Vector3(0f, 5f, 0f);
        Frames(30);
        Assert.False(center.enabled);
        // One frame below the slingshot (y -3), then back above it, is enough to turn the collider
        // on again.
        ball.transform.position = new Vector3(0f, -3f, 0f);
        Frames(1);
        ball.transform.position = new Vector3(0f, 5f, 0f);
        Frames(1);
        Assert.True(center.enabled);
    }

    [Fact]
    public void ThrusterNudgesBallAndRecharges()
    {
        // The lessons would pause play mid-test, so they are marked as seen before the level
        // starts.
        StartLevel(beforeLevel: SkipTimedFtues);
        List<string> events = new List<string>();
        Ball.BallEventHandler<EventArgsBall> used = a => events.Add("Used");
        Ball.BallEventHandler<EventArgsBall> empty = a => events.Add("Empty");
        Ball.BallEventHandler<EventArgsBall> recharged = a => events.Add("Recharged");
        Ball.ThrusterUsedEvent += used;
        Ball.ThrusterEmptyEvent += empty;
        Ball.ThrusterRechargedEvent += recharged;
        try
        {
            // A swipe to the right, then the A key three times and once more with no charge left.
            Vector3 at = ball.transform.position;
            Touch(at, TouchPhase.Began);
            // The swipe itself is the first thruster use, and it pushes the ball right.
            Touch(at + new Vector3(4f, 0f, 0f), TouchPhase.Ended);
            Assert.True(ball.rigidbody2D.velocity.x > 0f);
            // Each press is one frame with A held and one frame with it released. The first three
            // presses use charges and the fourth finds none, which raises Empty instead of Used.
            for (int i = 0; i < 4; i++)
            {
                Input.SetKey(KeyCode.A, true);
                Frames(1);
                Input.SetKey(KeyCode.A, false);
                Frames(1);
            }
            Assert.True(ball.rigidbody2D.velocity.x < 0f);
            Assert.Equal(new[] { "Used", "Used", "Used", "Used", "Empty" }, events);
            // With all charges spent, the count of uses left is 0.
            Assert.Equal(0, ball.thrusterUses);

            // 65 frames bring back one charge, and the last event is Recharged.
            Frames(65);
            Assert.Equal(1, ball.thrusterUses);
            Assert.Equal("Recharged", events[events.Count - 1]);
            // The count is 4, the swipe plus the three A presses; the empty press is not counted.
            Assert.Equal(4, game.numThrustersUsed);
        }
        finally
        {
            Ball.ThrusterUsedEvent -= used;
            Ball.ThrusterEmptyEvent -= empty;
            Ball.ThrusterRechargedEvent -= recharged;
        }
    }

    [Fact]
    public void BallBreaksPinsBombsChainAndShellsHold()
    {
        // Play is held back so the shell can be attached to pin 4 before the level runs.
        StartLevel(pinCount: 5, play: false);
        // The fifth spot wears a two-layer cap shell, as a scene's pin would.
        Pin shelled = m_Pins[4];
        GameObject shell = CapShell(shelled);
        Play();
        List<Pin> collected = new List<Pin>();
        Toy.ToyEventHandler<EventArgsPin> onCollect = a => collected.Add(a.pin);
        Pin.PinCollectEvent += onCollect;
        try
        {
            // The ball is given 10 upward and one frame runs; the pin hit must then leave less
            // than that.
            ball.rigidbody2D.velocity = new Vector2(0f, 10f);
            Frames(1);
            // A trigger message straight to the pin collects it, with no physics needed.
            m_Pins[0].gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            Assert.True(ball.rigidbody2D.velocity.y < 10f);
            // Sounds counts the live AudioObjects with that id, so exactly one blue break sound is
            // playing.
            Assert.Equal(1, Sounds("pin_break_blue_000"));

            // The bomb at y 6 takes the pins 2 away with it, silently.
            m_Pins[2].ChangeStyle(Pin.Style.Bomb);
            m_Pins[2].gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            // The bomb is collected right after pin 0, then pins 1 and 3 in the chain; shelled pin
            // 4 is not taken.
            Assert.Equal(new[] { m_Pins[0], m_Pins[2], m_Pins[1], m_Pins[3] }, collected);
            Assert.Equal(1, Sounds("pin_break_bomb"));
            // The blue break sound count is still 1, so the pins taken by the bomb played no sound
            // of their own.
            Assert.Equal(1, Sounds("pin_break_blue_000"));

            // The shell keeps the pin's collider off until its second hit.
            Collision2D hit = new Collision2D(ball.collider2D, new ContactPoint2D(shelled.transform.position, new Vector2(0f, -1f)));
            shell.SendMessage("OnCollisionEnter2D", hit);
            Assert.False(shelled.collider2D.enabled);
            shell.SendMessage("OnCollisionEnter2D", hit);
            Assert.True(shelled.collider2D.enabled);
            // Once its collider is back on, the pin is collected by an ordinary trigger.
            shelled.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            Assert.True(shelled.isCollected);
        }
        finally
        {
            Pin.PinCollectEvent -= onCollect;
        }
    }

    [Fact]
    public void KilledBallRespawnsUntilOutOfBalls()
    {
        StartLevel(startingBallCount: 4);
        KillerContact killer = Place<KillerContact>();
        KillBox box = Place<KillBox>();
        box.gameObject.AddComponent<tk2dSlicedSprite>();
        KillBoxCore core = Place<KillBoxCore>();
        // The core is parented under the kill box.
        core.transform.parent = box.transform;
        KillArea area = Place<KillArea>();
        int deaths = 0;
        Ball.BallEventHandler<EventArgsBall> onDeath = a => deaths++;
        Ball.DeathEvent += onDeath;
        try
        {
            m_Pins[0].gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            // Collecting one pin raises the multiplier from 1 to 2.
            Assert.Equal(2, game.scoringSystem.multiplier);

            // Falling off the board: the ball goes at once, the multiplier resets, a new ball comes 1.25 s later.
            ball.transform.position = new Vector3(0f, -11f, 0f);
            Assert.True(RunUntil(() => deaths == 1));
            Assert.Null(ball);
            Assert.Equal(1, game.scoringSystem.multiplier);
            // 60 frames are not enough for the respawn; RunUntil then waits for it.
            Frames(60);
            Assert.Null(ball);
            Assert.True(RunUntil(() => ball != null));
            // 4 balls, less the first spawn and this respawn, leaves 2.
            Assert.Equal(2, game.remainingBallsCount);

            Collision2D hit = new Collision2D(ball.collider2D, new ContactPoint2D(ball.transform.position, new Vector2(0f, 1f)));
            // The killer contact only marks the ball as dying. The death and respawn follow later,
            // which is why RunUntil is used.
            killer.gameObject.SendMessage("OnCollisionEnter2D", hit);
            Assert.True(ball.isDying);
            Assert.True(RunUntil(() => deaths == 2) && RunUntil(() => ball != null));
            hit = new Collision2D(ball.collider2D, new ContactPoint2D(ball.transform.position, new Vector2(0f, 1f)));
            core.gameObject.SendMessage("OnCollisionEnter2D", hit);
            Assert.True(RunUntil(() => deaths == 3) && RunUntil(() => ball != null));
            // The fourth ball is now out and the count is 0, so the next death ends the game.
            Assert.Equal(0, game.remainingBallsCount);
            area.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            Assert.True(RunUntil(() => deaths == 4));
            Assert.Equal(Game.State.ShowingOutOfBalls, game.state);
            // Showing the out-of-balls state sets timeScale to 0, which stops play.
            Assert.Equal(0f, Time.timeScale);
        }
        finally
        {
            Ball.DeathEvent -= onDeath;
        }
    }

    [Fact]
    public void BucketsGiveFreeBallOrWinTheLevel()
    {
        StartLevel(play: false);
        CollectorBucket plain = Place<CollectorBucket>();
        // The bucket fields are private, so they are set by reflection before Play reads them.
        SetField(plain, "m_Score", 100);
        CollectorBucket exit = Place<CollectorBucket>();
        SetField(exit, "m_Score", 500);
        SetField(exit, "m_IsGameEnder", true);
        SetField(exit, "m_ExitTier", 3);
        SetField(exit, "m_ExitIndex", 3);
        Play();
        // After Play, the exit bucket holds one reward object in its socket.
        Assert.Equal(1, exit.rewardSocket.transform.childCount);
        List<object> raised = new List<object>();
        Game.GameEventHandler<EventArgsGob> onFree = a => raised.Add(a.gob);
        Game.GameEventHandler<EventArgsBool> onOver = a => raised.Add(a.b);
        Game.FreeBallEvent += onFree;
        Game.ShowingGameOverEvent += onOver;
        try
        {
            int balls = game.remainingBallsCount;
            plain.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            // Only FreeBallEvent has fired so far, and it carries the bucket's game object.
            Assert.Equal(new object[] { plain.gameObject }, raised);
            Assert.Null(ball);
            // The ball that went into the bucket is not taken from the count, so it comes back
            // free.
            Assert.Equal(balls, game.remainingBallsCount);
            Frames(150);
            Assert.Null(ball);
            Assert.True(RunUntil(() => ball != null));

            // Collecting a pin first raises the multiplier to 2, so the exit bucket scores 500 × 2
            // = 1000.
            m_Pins[0].gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            exit.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            Assert.Equal(500 * 2, game.scoringSystem.finalCollectorBucketScore);
            Assert.False(exit.rewardSocket.transform.GetChild(0).gameObject.activeSelf);
            Assert.Equal(Game.State.ShowingGameOverStarted, game.state);
            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsOfType<HudGuiEffectExitReward>().Length > 0));
            Assert.True(RunUntil(() => game.state == Game.State.ShowingGameOver));
            // raised[0] is the free-ball bucket, and raised[1] is the true flag from
            // ShowingGameOverEvent.
            Assert.Equal(true, raised[1]);
        }
        finally
        {
            Game.FreeBallEvent -= onFree;
            Game.ShowingGameOverEvent -= onOver;
        }
    }

    [Fact]
    public void BallPowerupsRunFromTheHeadOfTheQueue()
    {
        StartLevel(pinCount: 4, beforeLevel: SkipTimedFtues);
        m_Pins[0].ChangeStyle(Pin.Style.White);
        m_Pins[1].ChangeStyle(Pin.Style.Green);
        // Pins 1 and 3 are green, and pin 3 is the highest, so the first teleport goes there.
        m_Pins[3].ChangeStyle(Pin.Style.Green);
        CollectorBucket exit = Place<CollectorBucket>();
        SetField(exit, "m_IsGameEnder", true);
        SetField(exit, "m_ExitTier", 3);
        // The exit is placed at (3, 12), where the last teleport is expected to land.
        exit.transform.position = new Vector3(3f, 12f, 0f);
        EmpContact emp = Place<EmpContact>();
        ((Component)GetField(emp, "m_EffectSprite")).gameObject.AddComponent<tk2dSpriteAnimator>();
        Frames(1);
        List<string> runs = new List<string>();
        BallModifier.BallModifierEventHandler<EventArgsBallModifier> onTriggered = a => runs.Add("+" + a.ballModifier.style);
        BallModifier.BallModifierEventHandler<EventArgsBallModifier> onFinished = a => runs.Add("-" + a.ballModifier.style);
        BallModifier.TriggeredEvent += onTriggered;
        BallModifier.FinishedEvent += onFinished;
        try
        {
            // Teleport: to the highest green pin.
            Assert.True(ball.AttemptUsePowerup(BallModifier.Style.Teleport));
            // A teleport finishes at once, after exactly two events, +Teleport and -Teleport.
            Assert.True(RunUntil(() => runs.Count == 2));
            Assert.Equal(m_Pins[3].transform.position, ball.transform.position);
            Assert.False(ball.rigidbody2D.isKinematic);

            // Fire from a white pin; its umbrella is fully shown at top speed, no more.
            m_Pins[0].gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            Assert.True(ball.GetIsWreckingBall());
            // 40 is the slingshot's max shot speed from the launch test; at it, the umbrella alpha
            // reaches 1.
            ball.rigidbody2D.velocity = new Vector2(0f, 40f);
            Frames(1);
            BallModifier fire = Array.Find(ball.GetComponentsInChildren<BallModifier>(true), m => m.style == BallModifier.Style.Fire);
            Assert.Equal(1f, ((tk2dSprite)GetField(fire, "m_UmbrellaSprite")).color.a);

            // The vacuum waits behind the fire, then collects the pins within 3 of the ball.
            Assert.False(ball.AttemptUsePowerup(BallModifier.Style.Vacuum));
            Assert.True(RunUntil(() => runs.Count == 6));
            // Pins 2 and 3 are within 3 of the ball and are collected; pin 1 is out of reach.
            Assert.True(m_Pins[2].isCollected && m_Pins[3].isCollected && !m_Pins[1].isCollected);

            // With no collectable pin left, the teleport goes to the tier-3 exit.
            m_Pins[1].gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            Assert.True(ball.AttemptUsePowerup(BallModifier.Style.Teleport));
            Assert.True(RunUntil(() => runs.Count == 8));
            Assert.Equal(exit.transform.position, ball.transform.position);

            emp.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(ball.collider2D, new ContactPoint2D(ball.transform.position, new Vector2(0f, 1f))));
            // The EMP contact knocks the ball out and stops it dead.
            Assert.True(ball.GetIsKo());
            Assert.Equal(0f, ball.rigidbody2D.velocity.magnitude);
            Assert.True(RunUntil(() => runs.Count == 10));
            // (The ball starts the vacuum while the fire's FinishedEvent is being raised.)
            Assert.Equal(new[] { "+Teleport", "-Teleport", "+Fire", "+Vacuum", "-Fire", "-Vacuum", "+Teleport", "-Teleport", "+Emp", "-Emp" }, runs);
            // Fire is counted once, for the white pin. The two teleports are each counted.
            Assert.Equal(1, game.numBallModifierFireUsed);
            Assert.Equal(2, game.numBallModifierTeleportUsed);

            // A KO cuts in ahead of a running fire that finishes first: the fire's entry goes, the KO runs on.
            Assert.True(ball.AttemptUsePowerup(BallModifier.Style.Fire));
            // After 90 frames the fire is still running when the EMP hit arrives.
            Frames(90);
            emp.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(ball.collider2D, new ContactPoint2D(ball.transform.position, new Vector2(0f, 1f))));
            // The KO is checked while the fire has already finished (13 events) but the EMP has
            // not yet.
            Assert.True(RunUntil(() => runs.Count >= 13));
            Assert.True(ball.GetIsKo());
            Assert.True(RunUntil(() => runs.Count == 14));
            Assert.Equal(new[] { "+Fire", "+Emp", "-Fire", "-Emp" }, runs.GetRange(10, 4));
        }
        finally
        {
            BallModifier.TriggeredEvent -= onTriggered;
            BallModifier.FinishedEvent -= onFinished;
        }
    }

    [Fact]
    public void VacuumBreaksACapShellThenCollectsItsPin()
    {
        StartLevel(play: false, beforeLevel: SkipTimedFtues);
        GameObject shell = CapShell(m_Pins[0]);
        Play();
        Assert.True(ball.AttemptUsePowerup(BallModifier.Style.Vacuum));
        Frames(2);
        // In two frames, the vacuum first breaks the shell, which turns its collider off, and then
        // collects the pin under it.
        Assert.False(shell.GetComponent<Collider2D>().enabled);
        Assert.True(m_Pins[0].isCollected);
    }

    /// <summary>Puts a two-layer cap shell on a round pin spot, as a scene's pin would wear it (before Play).</summary>
    GameObject CapShell(Pin pin)
    {
        // Instantiate returns an Object, so the cast is needed. It throws if the loaded prefab is
        // not a GameObject.
        GameObject shell = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/PinSpecs/PinShellSpecRoundCap"));
        shell.transform.parent = pin.transform;
        // Both private fields must be set together, because the pin takes its shell type and spec
        // from them when play starts.
        SetField(pin, "m_Shell", Pin.Shell.Cap);
        SetField(pin, "m_PinShellSpec", shell.GetComponent<PinShellSpec>());
        return shell;
    }

    /// <summary>The player has seen the lessons that pause play (an empty thruster meter, a decaying multiplier).</summary>
    static void SkipTimedFtues()
    {
        // These three progression flags are the lessons that would otherwise pause the level.
        Main.instance.user.progression.SetHasExplainedThrusterMeter(true);
        Main.instance.user.progression.SetHasExplainedMultiplierTimedOut(true);
        Main.instance.user.progression.SetHasExplainedMultiplierSuspended(true);
    }

    static int Sounds(string audioID)
    {
        // Only AudioObjects still in the scene are counted, so a sound that has already finished
        // and been removed is missed.
        return Array.FindAll(UnityEngine.Object.FindObjectsOfType<AudioObject>(), o => o.audioID == audioID).Length;
    }

    /// <summary>A contact as the engine sends it: a trigger on either side gives OnTriggerEnter2D to both objects, else both get OnCollisionEnter2D.</summary>
    static void Contact(Collider2D a, Collider2D b)
    {
        if (a.isTrigger || b.isTrigger)
        {
            a.gameObject.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
            b.gameObject.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            // Both contact points sit at a's position, with normals facing opposite ways for the
            // two sides.
            a.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(b, new ContactPoint2D(a.transform.position, new Vector2(0f, 1f))), SendMessageOptions.DontRequireReceiver);
            b.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(a, new ContactPoint2D(a.transform.position, new Vector2(0f, -1f))), SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>One frame with a touch at a world point, in the camera's current screen pixels.</summary>
    static void Touch(Vector3 world, TouchPhase phase)
    {
        // The world point becomes a viewport fraction and is then scaled to pixels. For example,
        // (0.5, 0.25) on a 640×1136 screen is pixel (320, 284).
        Vector3 viewport = Camera.main.WorldToViewportPoint(world);
        Input.SetTouches(new Touch(new Vector2(viewport.x * Screen.width, viewport.y * Screen.height), phase));
        Frames(1);
    }
}
