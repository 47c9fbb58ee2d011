/*
 * Each test drives the game from its start through a Run. Do feeds it named presses such as Play,
 * Next or Home, and text commands such as "wait 0.1", "hold x y s", "axis Vertical 1" or "key
 * Escape". Show reads state back, either as a whole dictionary or as one entry such as "screen",
 * "active" or "host". Assertions also read Main's static fields after the steps. Handing one run's
 * Prefs path to a new Run checks what lasts from one start to the next.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Run;

/// <summary>
/// The start, the menus, pause and quit, as the example runs them.
/// </summary>
public class GameFlowTests
{
    [Fact]
    public void StartBuildsTheWorldAndShowsTheTitle()
    {
        // The "host" entry records the game's outward calls as text, such as a sound played.
        Dictionary<string, string> s = new Run().Show();
        Assert.Equal("MainMenu", s["screen"]);
        Assert.Equal("TitleScreenPicture", s["active"]);
        Assert.Contains("sound Music1", s["host"]);
        Assert.NotNull(Main.TerrainTransform);
        Assert.True(Main.Trees.Count > 0 && Main.Bushes.Count > 0 && Main.Animals.Count > 0);
        // There are seven cars: the player plus the six opponents that the first race reports.
        Assert.Equal(7, Main.Car.Count);
        Assert.NotNull(Main.ShadowMap);
        // The title plane's own material holds the title texture. The Info screen swaps the
        // texture on that same material, and Home swaps it back, as the next test checks.
        Assert.Same(Main.TitleScreenTexture, Main.TitleScreenTransform.renderer.sharedMaterial.mainTexture);
    }

    [Fact]
    public void TitleButtonsLeadToInfoCarChoosingAndTheStore()
    {
        Run r = new Run().Do(Info);
        Assert.Equal("Info", r.Show("screen"));
        Assert.Same(Main.InfoScreenTexture, Main.TitleScreenTransform.renderer.sharedMaterial.mainTexture);
        // InfoBack leads on to car choosing, not back to the title.
        r.Do(InfoBack);
        Assert.Equal("CarChoosing", r.Show("screen"));
        // Home with a short wait returns to the main menu, where Rate's store page appears as an
        // "open" call in "host".
        r.Do(Home, "wait 0.1", Rate);
        Dictionary<string, string> s = r.Show();
        Assert.Equal("MainMenu", s["screen"]);
        Assert.Same(Main.TitleScreenTexture, Main.TitleScreenTransform.renderer.sharedMaterial.mainTexture);
        Assert.Contains("open https://play.google.com/store/apps/details?id=com.example.rallygame", s["host"]);
        r.Do(Play);
        Assert.Equal("CarChoosing", r.Show("screen"));
    }

    [Fact]
    public void CarColourWrapsOverTheSixMaterials()
    {
        Run r = new Run().Do(Play);
        Material first = Main.Car[0].CarBody.renderer.sharedMaterial;
        // Colours are indices 0 to 5. Left from 0 wraps to 5, and Right from 5 wraps back to 0,
        // giving back the very same material instance.
        r.Do(Left);
        Assert.Equal("5", r.Show("car colour"));
        Assert.NotSame(first, Main.Car[0].CarBody.renderer.sharedMaterial);
        r.Do(Right);
        Assert.Equal("0", r.Show("car colour"));
        Assert.Same(first, Main.Car[0].CarBody.renderer.sharedMaterial);
    }

    [Fact]
    public void CourseChoosingWrapsScrollsAndBlinksNeverRaced()
    {
        // Play and Next reach course choosing on track 1, and Left wraps round to the last track,
        // 150.
        Run r = new Run().Do(Play, Next, Left);
        Assert.Equal("150", r.Show("track"));
        Texture shown150 = Main.SeedTextPlane.tPlane.renderer.sharedMaterial.mainTexture;
        r.Do(Right);
        Assert.Equal("1", r.Show("track"));
        // The number's old texture is destroyed when the new one replaces it.
        Assert.True(shown150 == null);
        // A touch held at viewport (0.07, 0.5) for 1 s steps the track down five times: 1, 150,
        // 149, 148, 147, 146.
        r.Do("hold 0.07 0.5 1");
        Assert.Equal("146", r.Show("track"));
        Assert.Equal("Never raced", Main.FinishTextLine[3]);
        bool shown = false, hidden = false;
        // Twenty waits of 0.1 s span the blink, so the line must be seen both on and off.
        for (int i = 0; i < 20; i++)
        {
            bool a = r.Do("wait 0.1").Show("active").Contains("FinishTextLine3");
            shown |= a;
            hidden |= !a;
        }
        Assert.True(shown && hidden);
    }

    [Fact]
    public void RaceStartBuildsTheRaceThenGoCountsDownToTheRace()
    {
        Run r = new Run().Do(Play, Next);
        // The race track is built only when Next leaves course choosing for the race start.
        Assert.Null(Main.RaceSplineTransform);
        r.Do(Next);
        Dictionary<string, string> s = r.Show();
        Assert.Equal("RaceStart", s["screen"]);
        Assert.True(Main.RaceSplineTransform.gameObject.activeSelf);
        Assert.Equal("6", s["opponents"]);
        Assert.Equal("This race has 6 opponents | You must be 1st for 15 seconds to win the race | You are a Level 1 Driver | Win the Race to Advance to Level 2", s["instructions"]);
        // All four instruction lines are active, in this order.
        Assert.Equal("InstructionLine0, InstructionLine1, InstructionLine2, InstructionLine3", string.Join(", ", s["active"].Split(", ").Where(n => n.StartsWith("Instruction"))));
        r.Do(Next);
        Assert.Equal("RaceGo", r.Show("screen"));
        // Go plus 2.5 s lands in the start countdown, and one more second reaches the race.
        r.Do(Go, "wait 2.5");
        s = r.Show();
        Assert.Equal("RaceStartTimer", s["screen"]);
        r.Do("wait 1");
        // A read of "host" returns only the calls made since the previous read, so both reads are
        // joined to hold the whole countdown; Substring(6) strips "sound ".
        string host = s["host"] + ", " + (s = r.Show())["host"];
        Assert.Equal("Race", s["screen"]);
        Assert.Equal(new[] { "Button2", "Button1", "Button1", "Button1", "Button2" }, host.Split(", ").Where(s => s.StartsWith("sound Button")).Select(s => s.Substring(6)));
        // A second into the race, the music switches to track 2 or 3.
        Assert.Matches("sound Music[23]", r.Do("wait 1").Show("host"));
    }

    [Fact]
    public void PauseRepeatAndHome()
    {
        Run r = new Run().Do(Play, Next, Next);
        // The car line at the race start is kept to check later that Repeat puts the car back
        // there.
        string start = r.Show("car");
        // The countdown takes 2.5 + 1 = 3.5 s, so "wait 4" is inside the race. The throttle then
        // moves the car before Next pauses.
        r.Do(Next, Go, "wait 4", "axis Vertical 1", "wait 1", Next, "wait 0.1");
        Assert.Equal("Pause", r.Show("screen"));
        Assert.Equal("Continue, Repeat, Home", r.Show("active"));
        r.Do(Next, "wait 0.1");
        Assert.Equal("Race", r.Show("screen"));
        // Next on the pause menu continues. Pausing again and pressing Repeat restarts at
        // RaceStart with the clock at 0.00.
        r.Do(Next, "wait 0.1", Repeat);
        Assert.Equal("RaceStart", r.Show("screen"));
        Assert.Equal("0.00", r.Show("race time"));
        Assert.Equal(start, r.Show("car"));
        r.Do(Next, Go, "wait 4", Next, "wait 0.1", Home, "wait 0.1");
        Assert.Equal("MainMenu", r.Show("screen"));
        Assert.Equal("0", r.Show("opponents"));
        // Home hides the track instead of destroying it, and no opponents are counted on the menu.
        Assert.False(Main.RaceSplineTransform.gameObject.activeSelf);
    }

    [Fact]
    public void EscapeQuitsAndAndroidAdsReachTheBridge()
    {
        // The second argument runs the game as on Android. Its ad calls reach "host" as "android"
        // lines, one at the race start and another on pause.
        Run r = new Run(null, RuntimePlatform.Android).Do(Play, Next, Next);
        Assert.Contains("android com.unity.wrapper.LeadBoltUnity.loadAd(LEADBOLT_SECTION_ID_1)", r.Show("host"));
        r.Do(Next, Go, "wait 4", Next, "wait 0.1");
        Assert.Contains("android com.unity.wrapper.LeadBoltUnity.loadAd(LEADBOLT_SECTION_ID_2)", r.Show("host"));
        // Escape sets the session's Quit flag. On the default platform, no "android" call is made
        // at all.
        r.Do("key Escape");
        Assert.True(r.Session.Quit);
        Assert.DoesNotContain("android", new Run().Do(Play, Next, Next).Show("host"));
    }

    /// <summary>Wins the race at once (the player leads at the start) by shortening the time to stay first.</summary>
    static Run WinRace(string prefs, float seconds)
    {
        Run r = new Run(prefs).ToRace();
        // The wait before the race is cut short sets how long the win takes: 0 gives the fastest
        // win, 2 a slower one.
        r.Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
        // The player already leads, so cutting the time to stay first to 0.5 s lets one more
        // second finish the race.
        Main.CarTimerForBeingFirstTime = 0.5f;
        r.Do("wait 1");
        Assert.Equal("RaceFinish", r.Show("screen"));
        return r;
    }

    [Fact]
    public void BestTimesAndLevelLastBetweenStartsAndASlowerTimeKeepsTheRecord()
    {
        Run first = new Run();
        // A fresh prefs file starts at level 1 with 150 best times, all infinite.
        Assert.Equal("1", first.Show("level"));
        float[] stored = PlayerPrefsX.GetFloatArray(Main.PlayerTimeKey);
        Assert.Equal(150, stored.Length);
        Assert.All(stored, t => Assert.Equal(float.PositiveInfinity, t));

        Run won = WinRace(first.Prefs, 0f);
        float best = Main.PlayerTime[0];
        Assert.True(best < 2f);
        // Times under ten seconds show with a leading zero, so 1.3 s shows as "0:01".
        Assert.Equal("New Course Record: 0:0" + (int)best, Main.FinishTextLine[3]);
        Assert.Equal("You are now a Level 2 Driver", Main.FinishTextLine[1]);

        // A second win, about 2 s slower, keeps the record and shows it as the best time instead.
        WinRace(first.Prefs, 2f);
        Assert.Equal(best, Main.PlayerTime[0]);
        Assert.Equal("Best Time: 0:0" + (int)best, Main.FinishTextLine[3]);

        Run again = new Run(first.Prefs).Do(Play, Next);
        // A restart from the same prefs shows level 3, because each of the two wins raised the
        // level by one.
        Assert.Equal("3", again.Show("level"));
        Assert.Equal(best, PlayerPrefsX.GetFloatArray(Main.PlayerTimeKey)[0]);
        Assert.Equal("Best Time: 0:0" + (int)best, Main.FinishTextLine[3]);
        again.Do(Next);
        Assert.Equal("You are a Level 3 Driver", Main.InstructionLine[2]);
        File.Delete(first.Prefs);
    }
}
