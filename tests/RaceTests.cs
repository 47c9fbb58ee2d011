/*
 * Plays the race through a Run from the title screen: the track built from the chosen course, and
 * the player's car (Main.Car[0]) under axis and touch input. It also covers pause, impacts,
 * sounds, opponents, checkpoints, turbo and the win. Drive steers toward the next checkpoint every
 * 0.1 s, and Turn measures heading changes in the ground plane. Hold builds touch commands from
 * the arrows' viewport positions, and AssertRibbonAround checks which part of the track ribbon is
 * visible. After each step, tests read Main's spline lists and car fields directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;
using static Run;

/// <summary>
/// The race: the track, the player's car, driving, checkpoints, places and the finish.
/// </summary>
public class RaceTests
{
    static Main.CarClass Car
    {
        get { return Main.Car[0]; }
    }

    /// <summary>A new game from the title screen to the first frames of the race on track 1.</summary>
    static Run StartRace()
    {
        return new Run().ToRace(3.1f);
    }

    /// <summary>Speed from show's car line.</summary>
    static float Speed(Run r)
    {
        // The car line is space-separated, with the speed as its fifth word.
        return F(r.Show("car").Split(' ')[4]);
    }

    /// <summary>Heading change from a to b in degrees, positive to the right.</summary>
    static float Turn(Vector3 a, Vector3 b)
    {
        // This is Atan2 of the cross term and the dot product in the x-z plane: a = (0,0,1) and b
        // = (1,0,0) give 90, a right turn.
        return Mathf.Atan2(a.z * b.x - a.x * b.z, a.x * b.x + a.z * b.z) * Mathf.Rad2Deg;
    }

    static float FlatDistance(Vector3 a, Vector3 b)
    {
        // Height is ignored, so slopes add no distance.
        return new Vector2(a.x - b.x, a.z - b.z).magnitude;
    }

    /// <summary>Full throttle, steering every 0.1 s towards (way 1) or away from (way -1) the next checkpoint, until done.</summary>
    static bool Drive(Run r, float seconds, Func<bool> done, int way = 1)
    {
        // Throttle is set once, and only the steering changes inside the loop.
        r.Do("axis Vertical 1");
        for (float t = 0f; t < seconds; t += 0.1f)
        {
            if (done())
            {
                return true;
            }
            // Within 4 degrees either way the wheel is centred; otherwise it is turned fully to
            // that side. A way of -1 mirrors the aim, so the car steers away.
            float a = way * Turn(Car.cTransform.forward, Main.RaceSplineMiddlePoints[Car.CarNextCheckPoint] - Car.cTransform.position);
            r.Do("axis Horizontal " + (a > 4f ? 1 : a < -4f ? -1 : 0), "wait 0.1");
        }
        // done is checked once more after the last step, so a goal met on the final wait still
        // counts.
        return done();
    }

    /// <summary>The example's hold of the arrow p, with the arrow second held as the second touch.</summary>
    static string Hold(TouchControl.Part p, float s, TouchControl.Part? second = null)
    {
        Vector2 b = TouchControl.TouchButton[(int)p].bPosition;
        // The invariant culture keeps the decimal point a dot in the command text.
        string h = string.Format(CultureInfo.InvariantCulture, "hold {0} {1} {2}", b.x, b.y, s);
        if (second != null)
        {
            Vector2 c = TouchControl.TouchButton[(int)second].bPosition;
            h += string.Format(CultureInfo.InvariantCulture, " {0} {1}", c.x, c.y);
        }
        return h;
    }

    /// <summary>The ribbon's quads are shown within 32 vertices of the next checkpoint and hidden (alpha 0) beyond.</summary>
    static void AssertRibbonAround(int checkpoint)
    {
        Color32[] c = Main.RaceSplineTransform.GetComponent<MeshFilter>().sharedMesh.colors32;
        Assert.Equal(Main.RaceSplineVertices.Count, c.Length);
        for (int i = 0; i < c.Length; i++)
        {
            // i / 4 * 4 is the first vertex of the quad. With checkpoint 5 (vertex 20), vertices 0
            // to 55 are opaque.
            Assert.Equal(Mathf.Abs(i / 4 * 4 - checkpoint * 4) > 32 ? 0 : 255, (int)c[i].a);
        }
    }

    [Fact]
    public void RaceBuildsClosedTrackForSeedWithCarsAtItsStart()
    {
        Run r = new Run().Do(Play, Next, Next);
        Assert.Equal("RaceStart", r.Show("screen"));
        List<Vector3> m = new List<Vector3>(Main.RaceSplineMiddlePoints);
        // The course is a closed loop: its last point lies within two segment widths of the first.
        Assert.True(m.Count > 30);
        Assert.True(Vector3.Distance(m[0], m[m.Count - 1]) < Main.RaceSplineSegmentWidth * 2f);
        float w = Main.RaceSplineSegmentWidth;
        // Neighbouring middle points are 1 to 1.5 widths apart on the ground.
        Assert.All(m.Skip(1).Select((p, i) => FlatDistance(m[i], p)), d => Assert.InRange(d, 1f, w * 1.5f));
        // The track bends both ways (only corners sharper than RaceSplineMaxAngle are kept out):
        // the turns to each side add up to more than a quarter of those to the other.
        float left = 0f, right = 0f;
        for (int i = 2; i < m.Count; i++)
        {
            float t = Turn(m[i - 1] - m[i - 2], m[i] - m[i - 1]);
            right += Mathf.Max(t, 0f);
            left -= Mathf.Min(t, 0f);
        }
        Assert.True(left > right * 0.25f && right > left * 0.25f);
        List<Vector3> v = Main.RaceSplineVertices;
        Assert.Equal(0, v.Count % 4);
        // Each quad's far edge (vertices 2, 3) is the next quad's near edge (0, 1), so the ribbon
        // has no gaps. Its width stays within half to twice RaceSplineThickness.
        for (int i = 0; i + 4 < v.Count; i += 4)
        {
            Assert.Equal(v[i + 2], v[i + 4]);
            Assert.Equal(v[i + 3], v[i + 5]);
            Assert.InRange(Vector3.Distance(v[i], v[i + 1]), Main.RaceSplineThickness * 0.5f, Main.RaceSplineThickness * 2f);
        }
        Assert.All(v, p => Assert.True(Mathf.Abs(p.x) < Main.TerrainSizeHalf && Mathf.Abs(p.z) < Main.TerrainSizeHalf));
        Vector3 along = m[1] - m[0];
        // Active cars start within 8 units of the first point and face along the track within 10
        // degrees; hidden cars are skipped.
        foreach (Main.CarClass c in Main.Car.Where(c => c.cTransform.gameObject.activeSelf))
        {
            Assert.True(FlatDistance(c.cTransform.position, m[0]) < 8f);
            Assert.InRange(Turn(along, c.cTransform.forward), -10f, 10f);
        }

        // Track 2 gives another course, and going back to track 1 rebuilds exactly the same
        // points.
        r.Do(Home, Play, Next, Right, Next);
        Assert.Equal("2", r.Show("track"));
        Assert.NotEqual(m[0], Main.RaceSplineMiddlePoints[0]);
        r.Do(Home, Play, Next, Left, Next);
        Assert.Equal("1", r.Show("track"));
        Assert.Equal(m, Main.RaceSplineMiddlePoints);
    }

    [Fact]
    public void MiddlePointsNextPointWrappingAndNearestPointSorting()
    {
        new Run().Do(Play, Next, Next);
        List<Vector3> v = Main.RaceSplineVertices;
        List<Vector3> m = Main.GetRaceSplineMiddlePointsList();
        // Point k lies halfway between vertices 4k and 4k+1, and one extra point closes on the
        // last quad's far edge.
        Assert.Equal(v.Count / 4 + 1, m.Count);
        Assert.Equal((v[4] + v[5]) * 0.5f, m[1]);
        Assert.Equal((v[v.Count - 2] + v[v.Count - 1]) * 0.5f, m[m.Count - 1]);

        int max = m.Count - 1;
        Car.CarNextCheckPoint = 5;
        // With the next checkpoint at 5, six ahead is 11, and from max - 6 it reaches max exactly.
        Assert.Equal(11, Main.GetNextRaceSplinePoint(0, 6));
        Car.CarNextCheckPoint = max - 6;
        Assert.Equal(max, Main.GetNextRaceSplinePoint(0, 6));
        Car.CarNextCheckPoint = max - 2;
        // Past the end it wraps without repeating index 0: max - 2 + 6 - max gives 4.
        Assert.Equal(4, Main.GetNextRaceSplinePoint(0, 6));

        List<int> sorted = Main.GetRaceSplineMiddlePointsSortedByDistance(m[10] + Vector3.up);
        // Only even indices take part, (m.Count + 1) / 2 of them, ordered nearest first from a
        // point just above m[10].
        Assert.Equal(Enumerable.Range(0, (m.Count + 1) / 2).Select(i => i * 2), sorted.OrderBy(i => i));
        Assert.Equal(10, sorted[0]);
        for (int i = 1; i < sorted.Count; i++)
        {
            Assert.True(Vector3.Distance(m[10], m[sorted[i - 1]]) <= Vector3.Distance(m[10], m[sorted[i]]));
        }
        // Rank 1 in that order is the nearest point other than m[10] itself.
        Assert.Equal(sorted[1], Main.GetNearestRaceSplinePoint(m[10], 1));
    }

    [Fact]
    public void AxesDriveTurnBrakeAndReverseTheCar()
    {
        Run r = StartRace();
        Vector3 p0 = Car.cTransform.position, f0 = Car.cTransform.forward;
        // Two seconds of full throttle give a speed of 15 to 25 and move the car over 15 units
        // along its start heading.
        r.Do("axis Vertical 1", "wait 2");
        Assert.InRange(Speed(r), 15f, 25f);
        Assert.True(Vector3.Dot(Car.cTransform.position - p0, f0) > 15f);

        r.Do("axis Horizontal 1", "wait 1");
        // A second of full right turn swings the heading 45 to 120 degrees, while the velocity
        // stays within about 26 degrees of it.
        Assert.InRange(Turn(f0, Car.cTransform.forward), 45f, 120f);
        Assert.True(Vector3.Dot(Car.cRigidbody.velocity.normalized, Car.cTransform.forward) > 0.9f);

        // With both axes released, the car is close to still within 2 s.
        r.Do("axis Horizontal 0", "axis Vertical 0", "wait 2");
        Assert.True(Speed(r) < 0.5f);

        // Holding the axis back drives the car backwards at more than 5.
        r.Do("axis Vertical -1", "wait 1");
        Assert.True(Vector3.Dot(Car.cRigidbody.velocity, Car.cTransform.forward) < -5f);
    }

    [Fact]
    public void TouchArrowsDriveTurnAndReverseTheCar()
    {
        Run r = StartRace();
        Vector3 p0 = Car.cTransform.position, f0 = Car.cTransform.forward;
        // The touch arrows drive the car the same way the axes do.
        r.Do(Hold(TouchControl.Part.ArrowUp, 2));
        Assert.True(Speed(r) > 15f);
        Assert.True(Vector3.Dot(Car.cTransform.position - p0, f0) > 15f);

        // Up with Right as the second finger speeds up while it turns right.
        float v = Speed(r);
        Vector3 f1 = Car.cTransform.forward;
        r.Do(Hold(TouchControl.Part.ArrowUp, 1, TouchControl.Part.ArrowRight));
        Assert.True(Speed(r) > v + 2f);
        Assert.True(Turn(f1, Car.cTransform.forward) > 5f);

        Vector3 f2 = Car.cTransform.forward;
        // Right alone turns the car more than 10 degrees in half a second.
        r.Do(Hold(TouchControl.Part.ArrowRight, 0.5f));
        Assert.True(Turn(f2, Car.cTransform.forward) > 10f);

        // Down held for 2 s reverses the car.
        r.Do(Hold(TouchControl.Part.ArrowDown, 2));
        Assert.True(Vector3.Dot(Car.cRigidbody.velocity, Car.cTransform.forward) < -3f);
    }

    [Fact]
    public void PauseFreezesTheCarAndContinueGivesBackItsVelocity()
    {
        Run r = StartRace();
        r.Do("axis Vertical 1", "wait 2");
        float v = Speed(r);
        // Next during the race pauses it.
        r.Do(Next, "wait 0.1");
        Assert.Equal("Pause", r.Show("screen"));
        // While paused, the body is kinematic and the engine silent, and the car line stays the
        // same over a second.
        Assert.True(Car.cRigidbody.isKinematic);
        Assert.False(Car.cSound.EngineAudio.isPlaying);
        string at = r.Show("car");
        r.Do("wait 1");
        Assert.Equal(at, r.Show("car"));

        r.Do(Next, "wait 0.1");
        Assert.Equal("Race", r.Show("screen"));
        // Continuing brings the speed back to between v and 3 more, since the throttle is still
        // held.
        Assert.False(Car.cRigidbody.isKinematic);
        Assert.InRange(Speed(r), v, v + 3f);
        Assert.True(Car.cSound.EngineAudio.isPlaying);
    }

    [Fact]
    public void HitDeformsTheBodyOnceAndPlaysTheImpactSound()
    {
        Run r = StartRace();
        string body = r.Show("car body");
        // The hit is stored with size 20 and flagged. The next frame clears both and dents the
        // body.
        r.Do("hit 0 0 -20");
        Assert.Contains("sound CarImpact", r.Show("host"));
        Assert.Equal(20f, Car.cVisuals.localImpactVelocity.magnitude, 3);
        Assert.True(Main.CarImpacted);
        r.Do("wait 0.1");
        Assert.Equal(Vector3.zero, Car.cVisuals.localImpactVelocity);
        Assert.False(Main.CarImpacted);
        Assert.NotEqual(body, r.Show("car body"));

        // A second hit dents a new copy of the collider mesh and destroys the first copy, never the shared base.
        Mesh dented = Car.DeformColliders[0].sharedMesh;
        Assert.NotSame(Main.BaseCarBodyColliderMesh, dented);
        r.Do("hit 0 0 -20", "wait 0.1");
        Assert.True(dented == null);
        Assert.True(Main.BaseCarBodyColliderMesh != null);
    }

    [Fact]
    public void EngineAndSkidSoundsFollowTheCar()
    {
        Run r = StartRace();
        // Engine pitch rises with speed, and there is no skid while going straight.
        AudioSource engine = Car.cSound.EngineAudio, skid = Car.cSound.SkidAudio;
        r.Do("axis Vertical 1", "wait 1");
        Assert.True(engine.isPlaying);
        float pitch = engine.pitch;
        r.Do("wait 2");
        Assert.True(engine.pitch > pitch + 0.1f);
        Assert.False(skid.isPlaying);

        // A full turn at speed starts the skid, and straightening out ends it.
        r.Do("axis Horizontal 1", "wait 0.5");
        Assert.True(skid.isPlaying);
        r.Do("axis Horizontal 0", "wait 1");
        Assert.False(skid.isPlaying);
        // This read of "host" only empties what was recorded so far, so the check below sees just
        // the sounds from the release on.
        r.Show("host");

        // Letting go of the throttle also skids until the car slows, while the engine keeps
        // running at a lower pitch.
        r.Do("axis Vertical 0", "wait 0.2");
        Assert.True(skid.isPlaying);
        Assert.Contains("sound CarSkid", r.Show("host"));
        r.Do("wait 2");
        Assert.False(skid.isPlaying);
        Assert.True(engine.isPlaying);
        Assert.True(engine.pitch < pitch);
    }

    [Fact]
    public void OpponentsDriveTheTrackAndTakeTheLeadFromAStillPlayer()
    {
        Run r = StartRace();
        Assert.Equal("6", r.Show("opponents"));
        Vector3 start = Main.RaceSplineMiddlePoints[0];
        r.Do("wait 2");
        // The still player leads at first, and its time as first runs with the race, lagging by
        // less than 0.4 s.
        Assert.Equal("1", r.Show("place"));
        float t = F(r.Show("race time"));
        Assert.InRange(F(r.Show("first for")), t - 0.4f, t);

        r.Do("wait 7");
        // A 7 s wait adds 7 s to the race time, within 0.05.
        Assert.InRange(F(r.Show("race time")), t + 6.95f, t + 7.05f);
        // Every opponent still on track has passed checkpoint 5, now aims at 11, and is over 60
        // units from the start. The still player is therefore last, and its time as first is
        // reset.
        foreach (Main.CarClass c in Main.Car.Skip(1).Where(c => c.cTransform.gameObject.activeSelf))
        {
            Assert.Equal(1, c.CarPassedCheckPointsCount);
            Assert.Equal(11, c.CarNextCheckPoint);
            Assert.True(FlatDistance(c.cTransform.position, start) > 60f);
        }
        Assert.Equal("7", r.Show("place"));
        Assert.Equal("0.00", r.Show("first for"));
    }

    [Fact]
    public void CheckpointsAdvanceWithSoundRibbonAndTurbo()
    {
        Run r = StartRace();
        // The first checkpoint is middle point 5, and the ribbon is shown around it.
        Assert.StartsWith("5 at ", r.Show("checkpoint"));
        Assert.Equal(Main.RaceSplineMiddlePoints[5], Car.CarNextCheckPointTransform.position);
        AssertRibbonAround(5);

        Assert.True(Drive(r, 8, () => Car.CarPassedCheckPointsCount == 1));
        Assert.Contains("sound CheckPoint1", r.Show("host"));
        Assert.EndsWith("passed 1", r.Show("checkpoint"));
        // Checkpoints are six middle points apart, and the passed length adds the straight
        // distance between them.
        Assert.Equal(11, Car.CarNextCheckPoint);
        Assert.Equal(Vector3.Distance(Main.RaceSplineMiddlePoints[5], Main.RaceSplineMiddlePoints[11]), Car.CarPassedCheckPointsLength, 3);
        Assert.Equal(Main.RaceSplineMiddlePoints[11], Car.CarNextCheckPointTransform.position);
        AssertRibbonAround(11);
        Assert.Equal(1f, Car.TurboBoost);

        // Passing the second checkpoint starts the turbo.
        Assert.True(Drive(r, 8, () => Car.CarPassedCheckPointsCount == 2));
        Assert.Contains("sound CarTurbo", r.Show("host"));
        Assert.Equal(Main.TurboBoostMultiplier, Car.TurboBoost);
        // The boost lasts past 1.6 s but ends by 2.2 s, and the speed passes 55 while it holds.
        r.Do("axis Horizontal 0", "wait 1.6");
        Assert.Equal(Main.TurboBoostMultiplier, Car.TurboBoost);
        Assert.True(Speed(r) > 55f);
        r.Do("wait 0.6");
        Assert.Equal(1f, Car.TurboBoost);
        // Steered away for 1.5 s without the boost, the speed drops back to at most 50.5.
        Drive(r, 1.5f, () => false, -1);
        Assert.True(Speed(r) <= 50.5f);
    }

    [Fact]
    public void BeingFirstForFifteenSecondsFinishesAndSavesLevelAndBestTime()
    {
        Run r = StartRace();
        // Driving for the checkpoints from the start keeps the player first until the race ends.
        Assert.True(Drive(r, 20, () => Main.CurrentScreen != Main.MenuScreens.Race));
        r.Do("wait 0.1");
        Assert.Contains("sound CheckPoint2", r.Show("host"));
        Assert.Equal("RaceFinish", r.Show("screen"));
        float t = F(r.Show("race time"));
        // Fifteen seconds in first place, plus a short lead-in, give a race time of 15 to 16.
        Assert.InRange(t, 15f, 16f);
        // Times show as minutes and two-digit seconds, so 15.4 shows as 0:15.
        string time = "0:" + ((int)t).ToString("00");
        Assert.Equal("Congratulations! You won! | You are now a Level 2 Driver | Your time was " + time + " | New Course Record: " + time, r.Show("finish"));
        Assert.Equal("2", r.Show("level"));
        // Level 2 is stored as 1, since levels are counted from 0.
        Assert.Equal(1, PlayerPrefs.GetInt("Level"));
        string best = r.Show("best time");
        Assert.Equal(t, F(best), 2);

        // A new Run on the same prefs reads back both the level and the best time.
        Run next = new Run(r.Prefs);
        Assert.Equal("2", next.Show("level"));
        Assert.Equal(best, next.Show("best time"));
    }
}
