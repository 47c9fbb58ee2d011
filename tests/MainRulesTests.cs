/*
 * Checks Main's rules for best times, levels and opponent counts, places, the terrain's square
 * grid and turbo. Several tests start from a prefs file written line by line as key, tab and
 * value, so a rule can be checked from a chosen stored state. Others drive a Run to the race and
 * then set fields of Main directly between short waits.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Run;

public class MainRulesTests
{
    static Run WithPrefs(params string[] lines)
    {
        // The file is written before the Run is made, so the game finds these values when it
        // starts.
        string p = NewPrefs();
        File.WriteAllLines(p, lines);
        return new Run(p);
    }

    [Fact]
    public void BestTimesShowAsMinutesAndTwoDigitSeconds()
    {
        float[] t = Enumerable.Repeat(float.PositiveInfinity, 150).ToArray();
        t[0] = 65.4f;
        t[1] = 9.5f;
        t[2] = 600f;
        // The round-trip "R" format keeps each float exact, and unraced tracks stay infinite.
        Run r = WithPrefs("PlayerTime\t" + string.Join(" ", t.Select(v => v.ToString("R", System.Globalization.CultureInfo.InvariantCulture))));
        r.Do(Play, Next);
        Assert.Equal("RaceChoosing", r.Show("screen"));
        // A null first step becomes an empty Do, so track 1 is read before the two Right presses.
        // The lazy query runs at ToArray, in order.
        var seen = new[] { null, Right, Right }.Select(c => r.Do(c ?? "").Show("track") + " " + Main.FinishTextLine[3]);
        // Seconds are truncated and padded to two digits: 65.4 gives 1:05, 9.5 gives 0:09, and 600
        // gives 10:00.
        Assert.Equal(new[] { "1 Best Time: 1:05", "2 Best Time: 0:09", "3 Best Time: 10:00" }, seen.ToArray());
    }

    [Fact]
    public void LevelFromPrefsIsClampedAndSetsTheOpponentsCount()
    {
        // Levels are kept from 0 (shown as 1); 6 - level mod 6 opponents race.
        foreach (var (kept, level, opponents, line) in new[]
        {
            (7, "8", "5", "This race has 5 opponents"),
            (500, "150", "1", "This race has 1 opponent"),
            (-4, "1", "6", "This race has 6 opponents"),
        })
        {
            // 7 is kept and shown as 8, with 6 - 7 % 6 = 5 opponents. 500 is cut to 149 and shown
            // as 150, with 6 - 5 = 1 opponent. -4 is raised to 0 and shown as 1, with 6 opponents.
            Run r = WithPrefs("Level\t" + kept);
            r.Do(Play, Next, Next);
            Assert.Equal("RaceStart", r.Show("screen"));
            Assert.Equal(level, r.Show("level"));
            Assert.Equal(opponents, r.Show("opponents"));
            Assert.Equal(line, r.Show("instructions").Split(" | ")[0]);
            // The clamped level is written back to the prefs file.
            Assert.Contains("Level\t" + (int.Parse(level) - 1), File.ReadAllLines(r.Prefs));
        }
    }

    [Fact]
    public void PlaceCountsPassedCheckpointsAndTiesKeepThePlayerAhead()
    {
        Run r = new Run().ToRace();
        // All have passed the start's checkpoint: a tie, and the player is first.
        Assert.True(Main.Car.All(c => c.CarPassedCheckPointsCount == 0));
        Assert.Equal("1", r.Show("place"));
        // Car 3 passing one checkpoint puts the player 2nd, and the player matching it is 1st
        // again by the tie. Car 5 at 2 and car 6 at 3 push the player to 2nd and then 3rd, and 4
        // passed makes the player 1st.
        var steps = new[] { (3, 1, "2"), (0, 1, "1"), (5, 2, "2"), (6, 3, "3"), (0, 4, "1") };
        foreach (var (car, passed, place) in steps)
        {
            Main.Car[car].CarPassedCheckPointsCount = passed;
            r.Do("wait 0.3");
            Assert.Equal(place, r.Show("place"));
        }
    }

    [Fact]
    public void CarSquareIsFoundOnTheSixteenBySixteenSectorsWithItsNeighbours()
    {
        new Run().ToRace();
        // 768 / 16 = 48 units a square, counted from the terrain's corner at -384.
        Vector3 p = Main.Car[0].cTransform.position;
        // Column and row come from truncating the offsets from the terrain's corner.
        int x = (int)((p.x + 384) / 48), z = (int)((p.z + 384) / 48);
        int sn = Main.CarSquareNumber[0];
        // Squares are numbered row by row: row z times 16, plus column x.
        Assert.Equal(z * 16 + x, sn);
        Vector3 c = Main.GetSquareCenter(sn);
        Assert.True(Math.Abs(c.x - p.x) <= 24 && Math.Abs(c.z - p.z) <= 24 && c.y == 0);
        int[] near = Enumerable.Range(0, Main.Trees.Count).Where(i =>
        {
            int s = Main.Trees[i].SquareNumber;
            return Math.Abs(s % 16 - x) <= 1 && Math.Abs(s / 16 - z) <= 1;
        }).ToArray();
        Assert.NotEmpty(near);
        // The car's tree list holds every tree within one row and one column of its square, in
        // tree order.
        Assert.Equal(near, Main.TreesNumbersInCarSquares[0]);

        // Near the corners, column 15 of row 0 is square 15, and column 0 of row 15 is square 240.
        Assert.Equal(15, Main.GetSquareNumber(new Vector3(383.9f, 0, -383.9f)));
        Assert.Equal(240, Main.GetSquareNumber(new Vector3(-383.9f, 0, 383.9f)));
        // Square 17 is column 1, row 1, so its centre is -384 + 48 + 24 = -312 on both axes.
        Assert.Equal(new Vector3(-312, 0, -312), Main.GetSquareCenter(17));
        // At the terrain's edge the neighbours stop: square 15's ring holds 14, 30 and 31, not 16.
        Main.CarSquareNumber[0] = 15;
        Assert.Equal(new[] { 14, 15, 30, 31 }, Enumerable.Range(0, 256).Where(s => Main.IsSquareOfCar(s, 0)));
    }

    /// <summary>Puts the player on its next checkpoint for one frame.</summary>
    static void PassCheckpoint(Run r)
    {
        Main.Car[0].cTransform.position = Main.RaceSplineMiddlePoints[Main.Car[0].CarNextCheckPoint];
        // A short wait lets one frame register the pass.
        r.Do("wait 0.01");
    }

    [Fact]
    public void TurboBoostStartsAtTheLevelsShareOfTheCheckpoints()
    {
        Color plain = new Color(1f, 1f, 1f, 0.5f), boosted = new Color(0.5f, 0.75f, 1f, 0.5f);
        // Level 74 of 0..149: checkpoints from CheckPointsCount * 74/149 on are boosted.
        Run r = WithPrefs("Level\t74").ToRace();
        Assert.Equal(74 / 149f, Main.TurboBoostCountFactor);
        // Setting the count one short of that share lets the next pass reach it exactly.
        int first = (int)Math.Ceiling(Main.CheckPointsCount * Main.TurboBoostCountFactor);
        Main.Car[0].CarPassedCheckPointsCount = first - 1;
        PassCheckpoint(r);
        Assert.Equal((plain, 1f), (Main.CheckPointMaterial.color, Main.Car[0].TurboBoost));
        PassCheckpoint(r);
        // The checkpoint material turns to the boosted colour on the second pass, but the car's
        // TurboBoost only rises on the third.
        Assert.Equal((boosted, 1f), (Main.CheckPointMaterial.color, Main.Car[0].TurboBoost));
        PassCheckpoint(r);
        Assert.Equal(Main.TurboBoostMultiplier, Main.Car[0].TurboBoost);
    }
}
