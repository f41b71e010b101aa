// Jobs of the toys and the camera (issue 9): flippers, doors, bumpers, cannons, pads, flingers,
// switches and goal listeners, moving parts, the game camera.
using System;
using System.Collections.Generic;
using UnityEngine;
using Evsaria;
using Lanviria;
using Xunit;

/// <summary>
/// Drives each toy and the game camera through the test world: it places a toy, feeds it fake
/// touches or sends its trigger and collision messages by hand, runs frames, and then checks
/// joints, the ball's state and positions.
/// </summary>
public class ToyTests : LevelWorld
{
    /// <summary>A frame of one physics step.</summary>
    const float STEP = 0.02f;

    /// <summary>The screen point of a world point under the main camera.</summary>
    static Vector2 ScreenPoint(Vector3 world)
    {
        // Viewport coordinates run from 0 to 1 on each axis, so scaling them by the screen size
        // gives the pixel point a touch needs.
        Vector3 v = Camera.main.WorldToViewportPoint(world);
        return new Vector2(v.x * Screen.width, v.y * Screen.height);
    }

    /// <summary>One frame with a touch in the given phase at the world point.</summary>
    static void Touch(Vector3 world, TouchPhase phase)
    {
        // The touch stays set after this frame, so callers clear it with an empty SetTouches when
        // the finger should lift.
        Input.SetTouches(new UnityEngine.Touch(ScreenPoint(world), phase));
        Frames(1);
    }

    /// <summary>Places a flipper-like toy whose paddle has its hinge.</summary>
    static HingeJoint2D PlacePaddle(Flipper flipper)
    {
        // Adds a hinge to the paddle the toy holds in its private field and returns that new
        // hinge, so a test can read the limits and motor the toy sets on it.
        return ((FlipperPaddle)GetField(flipper, "m_FlipperPaddle")).gameObject.AddComponent<HingeJoint2D>();
    }

    [Fact]
    public void FlipperFlipsWhileItsZoneIsTouched()
    {
        StartLevel();
        Flipper flipper = Place<Flipper>();
        HingeJoint2D hinge = PlacePaddle(flipper);
        GameObject zone = (GameObject)GetField(flipper, "m_TouchZoneGob");
        zone.AddComponent<BoxCollider2D>().size = new Vector2(2f, 2f);
        // The toy is moved after placing, so the touch zone follows it to around (3, -2) before
        // the first frame.
        flipper.transform.position = new Vector3(3f, -2f, 0f);
        Frames(1);
        // The first frame sets the paddle's swing range to -45 through 25 degrees.
        Assert.Equal(-45f, hinge.limits.min);
        Assert.Equal(25f, hinge.limits.max);

        // Not on a touch off its zone, nor while the ball is captured.
        Touch(zone.transform.position + new Vector3(3f, 0f, 0f), TouchPhase.Began);
        // The zone is 2 units wide, so a touch 3 units to the side of its centre falls outside it
        // and must not flip.
        Assert.False(hinge.useMotor);
        Input.SetTouches();
        // A captured ball blocks the flipper even when the touch lands inside its zone.
        ball.isCaptured = true;
        Touch(zone.transform.position, TouchPhase.Began);
        Assert.False(hinge.useMotor);
        Input.SetTouches();
        ball.isCaptured = false;
        // A frame with no touch lets the blocked touch end before the real one begins.
        Frames(1);

        Touch(zone.transform.position, TouchPhase.Began);
        Assert.True(hinge.useMotor);
        // While flipping, the motor drives the paddle at -1000.
        Assert.Equal(-1000f, hinge.motor.motorSpeed);
        // A held, stationary touch keeps the motor on, and it only turns off in the frame after
        // the touch is lifted.
        Touch(zone.transform.position, TouchPhase.Stationary);
        Assert.True(hinge.useMotor);
        Input.SetTouches();
        Frames(1);
        Assert.False(hinge.useMotor);
    }

    [Fact]
    public void OneWayDoorOpensForTheBallAndClosesAfterItsDuration()
    {
        StartLevel();
        OneWayDoor door = Place<OneWayDoor>();
        HingeJoint2D hinge = PlacePaddle(door);
        Frames(1);
        // At rest the motor holds the door shut.
        Assert.True(hinge.useMotor);

        // The trigger is sent by hand, so no collider overlap is needed, and the door lets go of
        // its motor at once.
        door.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        Assert.False(hinge.useMotor);
        // After 15 frames of 0.1 the door is still open, and by 25 such frames it has closed
        // again, so its open time falls between those two totals.
        Frames(15, 0.1f);
        Assert.False(hinge.useMotor);
        Frames(10, 0.1f);
        Assert.True(hinge.useMotor);
    }

    static T PlaceStrikeOut<T>() where T : BandBumper
    {
        T bumper = Place<T>();
        // Three benign sprite names give three hits that only crack the bumper, and the fourth hit
        // strikes out.
        SetField(bumper, "m_BenignSpriteNames", new[] { "crack0", "crack1", "crack2" });
        Frames(1);
        return bumper;
    }

    [Fact]
    public void BandBumpersBumpThenKnockOutOrKillTheBall()
    {
        StartLevel();
        // The contact normal points up, and every bump in this test sends the ball down faster
        // than 10.
        Collision2D hit = new Collision2D(ball.collider2D, new ContactPoint2D(ball.transform.position, new Vector2(0f, 1f)));
        BandBumper bumper = Place<BandBumper>();
        Frames(1);
        bumper.gameObject.SendMessage("OnCollisionEnter2D", hit);
        Assert.True(ball.rigidbody2D.velocity.y < -10f);

        BandBumperStrikeOutEmp emp = PlaceStrikeOut<BandBumperStrikeOutEmp>();
        for (int i = 0; i < 3; i++)
        {
            // The velocity is zeroed before each hit, so the check sees the bump's own push and
            // not speed left from the last one.
            ball.rigidbody2D.velocity = Vector2.zero;
            emp.gameObject.SendMessage("OnCollisionEnter2D", hit);
            Assert.True(ball.rigidbody2D.velocity.y < -10f);
            Assert.False(ball.GetIsKo());
        }
        // The fourth hit strikes out: the ball is knocked out and stopped dead instead of bumped.
        emp.gameObject.SendMessage("OnCollisionEnter2D", hit);
        Assert.True(ball.GetIsKo());
        Assert.Equal(Vector2.zero, ball.rigidbody2D.velocity);

        BandBumperStrikeOutKill kill = PlaceStrikeOut<BandBumperStrikeOutKill>();
        for (int i = 0; i < 3; i++)
        {
            kill.gameObject.SendMessage("OnCollisionEnter2D", hit);
        }
        // Three hits leave the ball alive, and the fourth marks it dying and makes this bumper its
        // capturer.
        Assert.False(ball.isDying);
        kill.gameObject.SendMessage("OnCollisionEnter2D", hit);
        Assert.True(ball.isDying);
        Assert.Same(kill, ball.capturerToy);

        // A game reset shows the first sprite again on a bumper still benign after a hit.
        BandBumperStrikeOutKill cracked = PlaceStrikeOut<BandBumperStrikeOutKill>();
        cracked.gameObject.SendMessage("OnCollisionEnter2D", hit);
        tk2dSprite cover = (tk2dSprite)GetField(cracked, "m_BenignCoverSprite");
        // One hit moves the cover from the first sprite name to the second.
        Assert.Equal("crack1", GetField(cover, "mSpriteName"));
        // GameReset is private on Game, so it is reached by reflection.
        typeof(Game).GetMethod("GameReset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(game, null);
        Assert.Equal("crack0", GetField(cover, "mSpriteName"));
    }

    [Fact]
    public void CannonCapturesTheBallAndShootsItAlongTheBarrelOnATouch()
    {
        StartLevel();
        Cannon cannon = Place<Cannon>();
        cannon.transform.position = new Vector3(4f, 1f, 0f);
        // Rotating by -90 degrees about z turns the barrel's up direction to +x, which is where
        // the shot is expected to go.
        cannon.transform.rotation = Quaternion.AngleAxis(-90f, Vector3.forward);
        // The trajectory line is read from the child TrajectoryLine so the test can see it shown
        // while the ball waits and hidden after the shot.
        Vectrosity.VectorLine line = (Vectrosity.VectorLine)GetField(cannon.GetComponentInChildren<TrajectoryLine>(), "m_TrajectoryLine");
        List<string> shots = new List<string>();
        Toy.ToyEventHandler<EventArgsToy> shoot = a => shots.Add(a.toy.name);
        // ShootEvent is static, so the handler is removed in the finally block to keep it from
        // outliving this test.
        Cannon.ShootEvent += shoot;
        try
        {
            Frames(1);
            cannon.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
            // Capture takes effect over a physics step: the ball turns kinematic and is parked at
            // the cannon's own position.
            Frames(1, STEP);
            Assert.Same(cannon, ball.capturerToy);
            Assert.True(ball.rigidbody2D.isKinematic);
            Assert.Equal(cannon.transform.position, ball.transform.position);
            Assert.True(line.active);

            // The touch is far from the cannon, so any touch fires a loaded cannon.
            Touch(new Vector3(-3f, 0f, 0f), TouchPhase.Began);
            Assert.Single(shots);
            Assert.Null(ball.capturerToy);
            Assert.False(ball.rigidbody2D.isKinematic);
            // The shot leaves at 40 along +x with no y part, which is the rotated barrel
            // direction.
            Assert.Equal(40f, ball.rigidbody2D.velocity.x, 3);
            Assert.Equal(0f, ball.rigidbody2D.velocity.y, 3);
            Assert.False(line.active);
            // The shot also queues a Pod ball modifier first in the ball's active queue.
            Assert.Equal(BallModifier.Style.Pod, ((List<BallModifier>)GetField(ball, "m_ModifierActiveQueue"))[0].style);
        }
        finally
        {
            Cannon.ShootEvent -= shoot;
        }
    }

    [Fact]
    public void BoostPadCarriesAndLaunchesWindPushesGripSlows()
    {
        StartLevel();
        BoostPad pad = Place<BoostPad>();
        // The pad's box is 1 wide and 2 tall around (5, 0), so it spans y from -1 to 1; the ball
        // enters at the bottom edge.
        pad.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
        pad.transform.position = new Vector3(5f, 0f, 0f);
        Frames(1);
        Rigidbody2D body = ball.rigidbody2D;
        ball.transform.position = new Vector3(5f, -1f, 0f);
        body.velocity = new Vector2(0f, 10f);
        pad.gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        Assert.True(body.isKinematic);
        Frames(1, STEP);
        // After one step the ball is carried partway and still inside the pad.
        Assert.InRange(ball.transform.position.y, -0.9f, 0.9f);
        Frames(2, STEP);
        // After three steps in all the ball reaches the top edge at (5, 1) and is released as a
        // dynamic body moving straight up at 48.
        Assert.Equal(new Vector3(5f, 1f, 0f), ball.transform.position);
        Assert.False(body.isKinematic);
        Assert.Equal(new Vector2(0f, 48f), body.velocity);

        WindArea wind = Place<WindArea>();
        // The -90 degree turn points the wind's up direction along +x.
        wind.transform.rotation = Quaternion.AngleAxis(-90f, Vector3.forward);
        body.velocity = Vector2.zero;
        wind.gameObject.SendMessage("OnTriggerStay2D", ball.collider2D);
        // One stay message adds a force of 200 for one fixed step, so velocity x becomes 200 times
        // fixedDeltaTime.
        Assert.Equal(200f * Time.fixedDeltaTime, body.velocity.x, 3);

        body.velocity = new Vector2(10f, 0f);
        body.angularVelocity = 10f;
        Place<GrippyArea>().gameObject.SendMessage("OnTriggerStay2D", ball.collider2D);
        // Grip scales both linear and angular speed by 0.9: 10 becomes 9 in the area, and the
        // surface then takes 9 to 8.1.
        Assert.Equal(9f, body.velocity.x, 3);
        Assert.Equal(9f, body.angularVelocity, 3);
        Place<GrippySurface>().gameObject.SendMessage("OnCollisionStay2D", new Collision2D(ball.collider2D));
        Assert.Equal(8.1f, body.velocity.x, 3);
        Assert.Equal(8.1f, body.angularVelocity, 3);
    }

    [Fact]
    public void SpinFlingerCapturesOnItsCoreAndFlingsOnATouch()
    {
        StartLevel();
        // The spin speed is set on the prefab before placing, since the flinger reads it when it
        // wakes.
        SpinFlinger flinger = PlaceWith<SpinFlinger>(f => SetField(f, "m_SpinSpeed", -50f));
        flinger.transform.position = new Vector3(4f, 0f, 0f);
        GameObject zone = (GameObject)GetField(flinger, "m_TouchZoneGob");
        zone.AddComponent<BoxCollider2D>().size = new Vector2(3f, 3f);
        Frames(1);
        // The flinger passes its spin speed to the child Spin2D's hinge motor.
        Assert.Equal(-50f, flinger.GetComponentInChildren<Spin2D>().GetComponent<HingeJoint2D>().motor.motorSpeed);
        ball.transform.position = new Vector3(4f, -3f, 0f);
        flinger.GetComponentInChildren<SpinFlingerCore>().gameObject.SendMessage("OnCollisionEnter2D", new Collision2D(ball.collider2D));
        Frames(1, STEP);
        Assert.Same(flinger, ball.capturerToy);
        // The ball came from below the flinger at (4, 0), so it is held under the core at 1.02
        // plus its radius from the centre.
        Assert.Equal(-1.02f - ball.radius, ball.transform.position.y, 3);

        Touch(zone.transform.position, TouchPhase.Began);
        Assert.Null(ball.capturerToy);
        // A touch in the zone flings the ball away from the core at 30, here straight down.
        Assert.Equal(new Vector2(0f, -30f), ball.rigidbody2D.velocity);
    }

    /// <summary>A swipe along x from the world point: down there, up dx units away.</summary>
    static void Swipe(Vector3 from, float dx)
    {
        Touch(from, TouchPhase.Began);
        // The finger lifts dx units to the side of where it came down, and the final empty frame
        // clears the touch.
        Touch(from + new Vector3(dx, 0f, 0f), TouchPhase.Ended);
        Input.SetTouches();
        Frames(1);
    }

    [Fact]
    public void FlypaperHoldsASlowBallUntilASwipeAwayOrATap()
    {
        StartLevel();
        Flypaper paper = Place<Flypaper>();
        paper.transform.position = new Vector3(4f, 0f, 0f);
        GameObject core = paper.GetComponentInChildren<FlypaperCore>().gameObject;
        Frames(1);
        Collision2D contact = new Collision2D(ball.collider2D);
        ball.transform.position = new Vector3(5f, 0f, 0f);
        ball.rigidbody2D.velocity = new Vector2(0f, -20f);
        // At speed 20 the ball bounces off the paper and is not caught.
        core.SendMessage("OnCollisionStay2D", contact);
        Assert.Null(ball.capturerToy);
        // At speed 5 the ball is slow enough to stick.
        ball.rigidbody2D.velocity = new Vector2(-5f, 0f);
        core.SendMessage("OnCollisionStay2D", contact);
        Frames(1, STEP);
        Assert.Same(paper, ball.capturerToy);
        // The ball came from the +x side of the paper at x = 4, so it is held at 4.52 plus its
        // radius.
        Assert.Equal(4.52f + ball.radius, ball.transform.position.x, 3);

        // A swipe toward the paper keeps the ball held, while a swipe away from it frees the ball
        // with velocity 20 along the swipe.
        Swipe(ball.transform.position, -3f);
        Assert.Same(paper, ball.capturerToy);
        Swipe(ball.transform.position, 3f);
        Assert.Null(ball.capturerToy);
        Assert.Equal(new Vector2(20f, 0f), ball.rigidbody2D.velocity);

        // With the tap option on, a plain tap on the ball also releases it.
        SetField(Main.instance, "m_IsFlypaperTap", true);
        ball.rigidbody2D.velocity = Vector2.zero;
        core.SendMessage("OnCollisionStay2D", contact);
        Assert.Same(paper, ball.capturerToy);
        Touch(ball.transform.position, TouchPhase.Began);
        Assert.Null(ball.capturerToy);
    }

    /// <summary>A listener of type T with one met object, one not-met object and one prefab to spawn.</summary>
    static T PlaceListener<T>(out GameObject met, out GameObject notMet) where T : GoalListener
    {
        // Each listener gets one object to switch on when its goal is met, one to switch off, and
        // one prefab to spawn as a child.
        T listener = Place<T>();
        met = new GameObject("met");
        notMet = new GameObject("notMet");
        ((List<GameObject>)GetField(listener, "m_MetGobList")).Add(met);
        ((List<GameObject>)GetField(listener, "m_NotMetGobList")).Add(notMet);
        ((List<UnityEngine.Object>)GetField(listener, "m_MetSpawnPrefabList")).Add(Resources.Load("AlwaysSelectMyParent"));
        return listener;
    }

    [Fact]
    public void MetGoalsToggleSwitchesAndListenersUntilAGameReset()
    {
        // Play is held back so that the goals, switches and HUD are set up before the level
        // starts.
        StartLevel(play: false);
        GoalCollectPins blue = Place<GoalCollectPins>();
        SetField(blue, "m_GoalPinStyle", GoalCollectPins.GoalPinStyle.Blue);
        // One blue pin meets this goal, and the toggle switch on the same object follows it.
        blue.amountRequired = 1;
        ToggleSwitch toggle = blue.gameObject.AddComponent<ToggleSwitch>();
        GameObject on = new GameObject("on"), off = new GameObject("off");
        ((List<GameObject>)GetField(toggle, "m_OnList")).Add(on);
        ((List<GameObject>)GetField(toggle, "m_OffList")).Add(off);
        // A second goal collects all pins; the score and all-pins listeners depend on it.
        SetField(Place<GoalCollectPins>(), "m_GoalPinStyle", GoalCollectPins.GoalPinStyle.All);
        GameObject[] met = new GameObject[3], notMet = new GameObject[3];
        GoalListener[] listeners = {
            PlaceListener<GoalListenerPins>(out met[0], out notMet[0]),
            PlaceListener<GoalListenerStarScoreThreshold>(out met[1], out notMet[1]),
            PlaceListener<GoalListenerStarScoreThresholdOrAllPins>(out met[2], out notMet[2]) };
        // The listeners wait for the blue goal, a 2-star score, and a 5-star score or all pins.
        SetField(listeners[0], "m_Style", GoalCollectPins.GoalPinStyle.Blue);
        SetField(listeners[1], "m_StarRating", 2);
        SetField(listeners[2], "m_StarRating", 5);
        // What the HUD prefab holds: the points pop-up and the meter's three stars.
        HudGuiScoring scoring = (HudGuiScoring)GetField(m_HudGui, "m_HudGuiScoring");
        SetField(scoring, "m_PrefabHudGuiEffectPoints", Resources.Load("HudGuiEffectPoints"));
        SetField(scoring, "m_MeterStars", new[] { Place<HudGuiScoringMeterStar>(), Place<HudGuiScoringMeterStar>(), Place<HudGuiScoringMeterStar>() });
        Play();
        // At the start the switch shows its on list and hides its off list, and no listener's met
        // object is active.
        Assert.True(on.activeSelf);
        Assert.False(off.activeSelf);
        Assert.All(met, g => Assert.False(g.activeSelf));

        // The assertions expect the first pin to meet the blue goal: the switch flips, the blue
        // listener shows its met object and spawns its prefab, and one pin is not enough for 2
        // stars.
        m_Pins[0].gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        Assert.False(on.activeSelf);
        Assert.True(off.activeSelf);
        Assert.True(met[0].activeSelf);
        Assert.False(notMet[0].activeSelf);
        Assert.NotNull(listeners[0].GetComponentInChildren<AlwaysSelectMyParent>());
        Assert.False(met[1].activeSelf);
        // Collecting the remaining pins meets every listener, including the one that takes 5 stars
        // or all pins.
        for (int i = 1; i < m_Pins.Count; i++)
        {
            m_Pins[i].gameObject.SendMessage("OnTriggerEnter2D", ball.collider2D);
        }
        Assert.All(met, g => Assert.True(g.activeSelf));
        Assert.All(notMet, g => Assert.False(g.activeSelf));

        typeof(Game).GetMethod("GameReset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(game, null);
        // After the reset and one frame, every switch and listener is back to its not-met state,
        // and the spawned children are gone.
        Frames(1);
        Assert.True(on.activeSelf);
        Assert.False(off.activeSelf);
        Assert.All(met, g => Assert.False(g.activeSelf));
        Assert.All(notMet, g => Assert.True(g.activeSelf));
        Assert.All(listeners, l => Assert.Null(l.GetComponentInChildren<AlwaysSelectMyParent>()));
    }

    /// <summary>Places T from its prefab after setting the prefab's serialized values (read at Awake).</summary>
    static T PlaceWith<T>(Action<T> set) where T : Component
    {
        set(((GameObject)Resources.Load(typeof(T).Name)).GetComponent<T>());
        // Place builds the toy from the prefab just changed, so Awake sees the new values.
        return Place<T>();
    }

    [Fact]
    public void PingPongsAndSpinnersMoveAlongTheirPaths()
    {
        // Each mover is placed in a different style to cover sliders, kinematic motion, spinners,
        // flip-flops and pongers with and without a body.
        PingPong2D slider = Place<PingPong2D>();
        PingPong2D kinematic = PlaceWith<PingPong2D>(p => SetField(p, "m_Style", PingPong2D.Style.Kinematic));
        Spin2D spin = Place<Spin2D>();
        Spin2D flipFlop = Place<Spin2D>();
        SetField(flipFlop, "m_IsFlipFlop", true);
        PingPonger ponger = Place<PingPonger>();
        ponger.gameObject.AddComponent<Rigidbody2D>();
        PingPonger bare = Place<PingPonger>();
        // A scene's component may start disabled and be enabled later.
        PingPong2D lateSlider = PlaceWith<PingPong2D>(p => { SetField(p, "m_Style", PingPong2D.Style.SliderJoint); p.enabled = false; });
        Spin2D lateSpin = PlaceWith<Spin2D>(p => p.enabled = false);
        Frames(1, STEP);
        SliderJoint2D joint = slider.GetComponent<SliderJoint2D>();
        Assert.True(joint.useMotor);
        Assert.True(joint.motor.motorSpeed > 100f);
        Assert.Equal(100f, spin.GetComponent<HingeJoint2D>().motor.motorSpeed);
        // The flip-flop starts its motor forward with limits on, and by 51 frames it has turned
        // back to negative speed.
        Assert.True(flipFlop.GetComponent<HingeJoint2D>().motor.motorSpeed > 0f);
        Assert.True(flipFlop.GetComponent<HingeJoint2D>().useLimits);
        lateSlider.enabled = true;
        lateSpin.enabled = true;

        Frames(50, STEP);
        Assert.True(joint.motor.motorSpeed > 0f);
        // After 51 steps of 0.02, t is 1.02, and the kinematic mover sits at sin(pi + 0.8 t) times
        // 2.7 along x.
        Assert.Equal(Mathf.Sin(Mathf.PI + 0.8f * 51 * STEP) * 2.7f, kinematic.transform.position.x, 3);
        Assert.Equal(100f, spin.GetComponent<HingeJoint2D>().motor.motorSpeed);
        Assert.True(flipFlop.GetComponent<HingeJoint2D>().motor.motorSpeed < 0f);
        // The ponger's x is 20 minus (cos(pi/2 + 0.5 t) + 1) times 20 at t = 1.02, and its added
        // body is made kinematic.
        Assert.Equal(20f - (Mathf.Cos(Mathf.PI * 0.5f + 0.5f * 51 * STEP) + 1f) * 20f, ponger.transform.position.x, 3);
        Assert.True(ponger.rigidbody2D.isKinematic);
        // The ponger without a body follows the same path.
        Assert.Equal(ponger.transform.position, bare.transform.position);
        Assert.True(lateSlider.GetComponent<SliderJoint2D>().motor.motorSpeed > 0f);
        Assert.Equal(100f, lateSpin.GetComponent<HingeJoint2D>().motor.motorSpeed);
    }

    [Fact]
    public void ProjectileSpawnerDropsOneAndRespawnsItBelowTheBoard()
    {
        StartLevel(play: false);
        GameObject prefab = (GameObject)Resources.Load("Projectile");
        // The spawner is given the loaded prefab changed here, so its projectiles get a body and
        // the Emp style.
        prefab.AddComponent<Rigidbody2D>();
        SetField(prefab.GetComponent<Projectile>(), "m_Style", Projectile.Style.Emp);
        ProjectileSpawner spawner = Place<ProjectileSpawner>();
        SetField(spawner, "m_PrefabEmp", prefab);
        spawner.transform.position = new Vector3(2f, 12f, 0f);
        Play();
        Projectile first = Assert.Single(UnityEngine.Object.FindObjectsOfType<Projectile>());
        // On play one projectile appears at the spawner and falls as a dynamic body.
        Assert.Equal(spawner.transform.position, first.transform.position);
        Assert.False(first.rigidbody2D.isKinematic);

        // At y = -9 the projectile is still live, and the same object remains.
        first.transform.position = new Vector3(2f, -9f, 0f);
        Frames(1);
        Assert.Same(first, Assert.Single(UnityEngine.Object.FindObjectsOfType<Projectile>()));
        // Below -11 it is replaced within two frames by a new one at the spawner, still leaving a
        // single projectile.
        first.transform.position = new Vector3(2f, -11f, 0f);
        Frames(2);
        Projectile second = Assert.Single(UnityEngine.Object.FindObjectsOfType<Projectile>());
        Assert.Equal(spawner.transform.position, second.transform.position);
        Assert.False(second.rigidbody2D.isKinematic);

        // Another spawner in the level leaves that spawner's projectiles to it.
        SetField(Place<ProjectileSpawner>(), "m_PrefabEmp", prefab);
        second.transform.position = new Vector3(2f, -11f, 0f);
        Frames(2);
        Assert.Equal(spawner.transform.position, Assert.Single(UnityEngine.Object.FindObjectsOfType<Projectile>()).transform.position);
    }

    [Fact]
    public void MimicAndFixedOffsetFollowAfterTheFrame()
    {
        GameObject target = new GameObject("target");
        Mimic mimic = Place<Mimic>();
        SetField(mimic, "m_MimicTarget", target.transform);
        FixedWorldOffsetFromParent follower = Place<FixedWorldOffsetFromParent>();
        follower.offset = new Vector3(0f, 1f, 0f);
        // The follower is parented to the target, which is then turned 90 degrees.
        follower.transform.parent = target.transform;
        target.transform.position = new Vector3(3f, 4f, 0f);
        target.transform.rotation = Quaternion.AngleAxis(90f, Vector3.forward);
        Frames(1);
        Assert.Equal(target.transform.position, mimic.transform.position);
        Assert.Equal(target.transform.rotation, mimic.transform.rotation);
        // The offset stays in world space despite the turn: (3, 4) plus (0, 1) gives (3, 5), where
        // a local offset would have rotated.
        Assert.Equal(3f, follower.transform.position.x, 3);
        Assert.Equal(5f, follower.transform.position.y, 3);
    }

    [Fact]
    public void GameCameraPansInFollowsTheBallZoomsOnThePullAndThePlayerPansIt()
    {
        // The top marker stands at 26, so the camera (size 8) ranges over 7.5..18.
        StartLevel(pinCount: 10, play: false);
        // The marker reads its height at Awake, so the scene's marker stands there before it wakes.
        UnityEngine.Object.DestroyImmediate(((TopMarker)UnityEngine.Object.FindObjectOfType(typeof(TopMarker))).gameObject);
        ((GameObject)Resources.Load("TopMarker")).transform.position = new Vector3(0f, 26f, 0f);
        Place<TopMarker>();
        Transform cam = m_GameCamera.transform;
        List<float> panYs = new List<float>();
        // Both pan handlers record the camera's y: the start event gives the top of the range and
        // the finish event gives the rest position.
        Game.GameEventHandler<EventArgs> panStarted = a => panYs.Add(cam.position.y);
        GameCamera.GameCameraEventHandler<EventArgs> panFinished = a => panYs.Add(cam.position.y);
        Game.ShowingIntroPanEvent += panStarted;
        GameCamera.IntroPanFinishedEvent += panFinished;
        try
        {
            Play();
        }
        finally
        {
            // These are static events, so they are unsubscribed whatever Play does.
            Game.ShowingIntroPanEvent -= panStarted;
            GameCamera.IntroPanFinishedEvent -= panFinished;
        }
        // The intro pan starts at the top limit of 18 and finishes at y = 0.
        Assert.Equal(new[] { 18f, 0f }, panYs);

        ball.transform.position = new Vector3(0f, 40f, 0f);
        Frames(60);
        // A ball at 40 is above the range, so the camera stops at its top limit of 18.
        Assert.Equal(18f, cam.position.y, 3);
        ball.transform.position = new Vector3(0f, 10f, 0f);
        Frames(60);
        // A ball at 10 is within the range, so the camera centres on it at the normal size of 8.
        Assert.Equal(10f, cam.position.y, 3);
        Assert.Equal(8f, Camera.main.orthographicSize, 3);

        // Pulling the slingshot zooms out (halfway while the ball is in its range).
        ball.transform.position = Vector3.zero;
        Slingshot sling = Place<Slingshot>();
        sling.transform.position = new Vector3(0f, -1f, 0f);
        Frames(30);
        // The ball is sent into the second chain collider of the first stage so the slingshot
        // takes hold of it.
        GameObject link = ((SlingshotStage[])GetField(sling, "m_Stages"))[0].chainColliders[1].gameObject;
        link.SendMessage("OnTriggerEnter2D", ball.collider2D);
        link.SendMessage("OnCollisionEnter2D", new Collision2D(ball.collider2D));
        Vector3 start = ball.transform.position;
        Touch(start, TouchPhase.Began);
        // Dragging 6 units down over 30 frames pulls the sling, and the camera widens to between
        // 12 and 12.5.
        for (int i = 0; i < 30; i++)
        {
            Touch(start + new Vector3(0f, -6f, 0f), TouchPhase.Moved);
        }
        Assert.InRange(Camera.main.orthographicSize, 12f, 12.5f);
        Touch(start + new Vector3(0f, -6f, 0f), TouchPhase.Ended);
        Input.SetTouches();
        // After release and 120 frames the size returns to about 8.
        Frames(120);
        Assert.Equal(8f, Camera.main.orthographicSize, 1);

        // The player drags the pan slider to the top; on release the camera goes back to the ball.
        HudGuiCameraPan pan = (HudGuiCameraPan)GetField(m_HudGui, "m_HudGuiCameraPan");
        // A Track with a Thumb child carrying the slider component is made under the pan HUD, so
        // press messages can be sent to the thumb.
        GameObject track = new GameObject("Track");
        track.transform.parent = pan.transform;
        GameObject thumb = new GameObject("Thumb");
        thumb.transform.parent = track.transform;
        thumb.AddComponent<HudGuiCameraPanSlider>();
        ball.rigidbody2D.velocity = Vector2.zero;
        ball.transform.position = new Vector3(0f, 10f, 0f);
        Frames(60);
        // While the thumb is pressed, a slider value of 1 pans the camera to the top limit of 18.
        thumb.SendMessage("OnPress", true);
        ((UISlider)GetField(pan, "m_Slider")).value = 1f;
        Frames(5);
        Assert.Equal(18f, cam.position.y, 3);
        // On release the camera returns to the ball at 10.
        thumb.SendMessage("OnPress", false);
        Frames(60);
        Assert.Equal(10f, cam.position.y, 3);
    }
}
