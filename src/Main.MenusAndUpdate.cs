/*
 * Runs the per-frame menu and race flow of a Unity racing game as one part of the Main class.
 * Update refreshes the aspect and touch input, reacts once to a change of CurrentScreen, and then
 * lets each on-screen button test for a press and move CurrentScreen between menu states. Buttons
 * and text planes are laid out in normalized screen space where x runs from 0 to 1 and heights are
 * multiplied by ResolutionAspect, so square buttons stay square. During a race the same Update
 * counts time, tracks the player's place, and ends the race once the player holds first place long
 * enough, while music fades between the title and race tracks.
 */
using UnityEngine;
using System;

public partial class Main : MonoBehaviour
{
    /// <summary>
    /// Tests whether p lies strictly inside an axis-aligned box of size bs centred on bp, so points
    /// exactly on an edge count as outside. For bs (0.1, 0.2) and bp (0.5, 0.5) the box spans x
    /// 0.45 to 0.55 and y 0.4 to 0.6.
    /// </summary>
    public static bool IsPointInButtonDimensions(Vector2 p, Vector2 bs, Vector2 bp)
    {
        Vector2 bh = bs * 0.5f;
        return (p.x > bp.x - bh.x) && (p.x < bp.x + bh.x) && (p.y > bp.y - bh.y) && (p.y < bp.y + bh.y);
    }

    /// <summary>
    /// Update calls this only when CurrentScreen has just changed. It points
    /// PauseContinueButtonTransform at whichever of the two icons matches the new state, so
    /// UpdatePauseButton places and hit-tests the visible one, and it toggles the two objects so
    /// that only that one shows.
    /// </summary>
    private void UpdatePauseEffect()
    {
        bool bPause = CurrentScreen == MenuScreens.Pause;
        PauseContinueButtonTransform = bPause ? ContinueButtonTransform : PauseButtonTransform;

        if (bPause)
        {
            PauseButtonTransform.gameObject.SetActive(false);
            ContinueButtonTransform.gameObject.SetActive(true);

            // Sound
            CheckPointSoundSource.Pause();
            // Entering pause silences the checkpoint sound and car 0's engine and skid audio.
            Car[0].cSound.EngineAudio.Pause();
            Car[0].cSound.SkidAudio.Pause();

            // The ad call here on entering pause passes 2, while the race start and race finish
            // pass 1.
            ShowLeadBoltAd(2);
        }
        else
        {
            PauseButtonTransform.gameObject.SetActive(true);
            ContinueButtonTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// With CurrentPressing false the button fires on release: a touch ending inside it or the
    /// mouse button going up. With CurrentPressing true it reports a hold: a touch in the
    /// Stationary phase or the mouse held down, so a finger sliding in the Moved phase does not
    /// count. TouchPosition is checked against touch 0 and Touch2Position against touch 1, so a
    /// second finger can use a button. The mouse checks appear in both halves, so a click matches
    /// if either stored position lies inside.
    /// </summary>
    private bool IsButtonPressed(Vector2 ButtonSize, Vector2 ButtonPosition, bool CurrentPressing = false)
    {
        return IsPointInButtonDimensions(TouchPosition, ButtonSize, ButtonPosition) && (((!CurrentPressing) && ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended) || Input.GetMouseButtonUp(0))) || (CurrentPressing && ((Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Stationary) || Input.GetMouseButton(0)))) || IsPointInButtonDimensions(Touch2Position, ButtonSize, ButtonPosition) && (((!CurrentPressing) && ((Input.touchCount > 0 && Input.GetTouch(1).phase == TouchPhase.Ended) || Input.GetMouseButtonUp(0))) || (CurrentPressing && ((Input.touchCount > 0 && Input.GetTouch(1).phase == TouchPhase.Stationary) || Input.GetMouseButton(0))));
    }

    /// <summary>
    /// Plays ButtonSound[sn] on the single shared ButtonSoundSource, so a new clip replaces any
    /// button sound still playing. In this file index 0 is used for ordinary presses and index 1
    /// for Go and for the race start.
    /// </summary>
    private void ButtonSoundPlay(int sn)
    {
        ButtonSoundSource.clip = ButtonSound[sn];
        ButtonSoundSource.Play();
    }

    /// <summary>
    /// The top-right toggle is shown during Race and Pause. Pressing it flips CurrentScreen between
    /// the two; the icon swap and the audio pausing follow in the next Update through
    /// UpdatePauseEffect.
    /// </summary>
    private void UpdatePauseButton()
    {
        PauseContinueButtonTransform.gameObject.SetActive(CurrentScreen == MenuScreens.Race || CurrentScreen == MenuScreens.Pause);
        if (PauseContinueButtonTransform.gameObject.activeSelf)
        {
            float bs = 0.1f;
            Vector2 bSize = new Vector2(bs, bs * ResolutionAspect);
            // The centre sits half a button plus InterfaceOffset in from the right and top edges,
            // and the vertical offset is scaled by ResolutionAspect like the height. With
            // InterfaceOffset 0.02 and aspect 1.5, the size is (0.1, 0.15) and the centre is
            // (0.93, 0.895).
            Vector2 bPosition = new Vector2(1f - ((bSize.x * 0.5f) + InterfaceOffset), 1f - (bSize.y * 0.5f) - InterfaceOffset * ResolutionAspect);

            bool bPress = IsButtonPressed(bSize, bPosition);
            if (bPress)
            {
                ButtonSoundPlay(0);

                if (CurrentScreen == MenuScreens.Pause)
                    CurrentScreen = MenuScreens.Race;
                else
                    CurrentScreen = MenuScreens.Pause;
            }

            InterfaceHelpers.UpdateInterfacePlane(PauseContinueButtonTransform, bPosition, bSize, 10f);
        }
    }

    /// <summary>
    /// The top-left button is shown in Pause and RaceFinish. A press restarts the current track by
    /// returning to RaceStart and rebuilding the race with InstantiateRace, without the true
    /// argument that the first start from RaceChoosing passes.
    /// </summary>
    private void UpdateRepeatButton()
    {
        RepeatButtonTransform.gameObject.SetActive(CurrentScreen == MenuScreens.Pause || CurrentScreen == MenuScreens.RaceFinish);
        if (RepeatButtonTransform.gameObject.activeSelf)
        {
            float bs = 0.1f;
            Vector2 bSize = new Vector2(bs, bs * ResolutionAspect);
            Vector2 bPosition = new Vector2(bSize.x * 0.5f + InterfaceOffset, 1f - (bSize.y * 0.5f) - InterfaceOffset * ResolutionAspect);

            bool bPress = IsButtonPressed(bSize, bPosition);
            if (bPress)
            {
                ButtonSoundPlay(0);

                CurrentScreen = MenuScreens.RaceStart;

                InstantiateRace();
            }

            InterfaceHelpers.UpdateInterfacePlane(RepeatButtonTransform, bPosition, bSize, 10f);
        }
    }

    /// <summary>
    /// Builds "minutes:seconds" from GetMinutes and GetSeconds and pads seconds below 10 with a
    /// zero, so 1 minute and 5 seconds gives "1:05". Minutes are not padded.
    /// </summary>
    private string GetSecondsFormattedString(float s)
    {
        int ss = GetSeconds(s);
        string ss_string = ss.ToString();
        if (ss < 10)
            ss_string = "0" + ss_string;
        return GetMinutes(s).ToString() + ":" + ss_string;
    }

    private void ShowBestPlayerTime(bool NewRecord = false)
    {
        if (PlayerTime[Seed] != Mathf.Infinity)
        {
            string s = GetSecondsFormattedString(PlayerTime[Seed]);
            string str = "Best Time: " + s;
            // NewRecord only swaps the label, and the time shown is still PlayerTime[Seed], so the
            // new record must already be stored there for it to appear.
            if (NewRecord)
                str = "New Course Record: " + s;
            if (FinishTextLine[3] != str)
            {
                FinishTextLine[3] = str;
                InterfaceHelpers.UpdateInterfaceTextTexture(FinishTextLineTextPlane[3], FinishTextLine[3], new Color(1f, 1f, 1f, 1f));
            }
        }
        else
        {
            string str = "Never raced";
            if (FinishTextLine[3] != str)
            {
                FinishTextLine[3] = str;
                InterfaceHelpers.UpdateInterfaceTextTexture(FinishTextLineTextPlane[3], FinishTextLine[3], new Color(1f, 1f, 1f, 1f));
            }
        }
    }

    private void SetCarMaterial(int CarNumber, int mn)
    {
        // Because sharedMaterial is assigned, the body uses the CarMaterial entry itself rather
        // than a per-renderer copy.
        Car[CarNumber].CarBody.renderer.sharedMaterial = CarMaterial[mn];
    }

    /// <summary>
    /// Folds n back into 0..SeedsCount-1 by a single step past either end: with SeedsCount 10, -1
    /// becomes 9 and 10 becomes 0. The callers here pass Seed plus or minus 1. The seed label and
    /// the "Track" text show Seed + 1, so players see 1 to SeedsCount.
    /// </summary>
    private void UpdateRaceChoosingSeedNumber(int n)
    {
        if (n < 0)
            n = SeedsCount - 1;
        else if (n >= SeedsCount)
            n = 0;

        Seed = n;
        InterfaceHelpers.UpdateInterfaceTextTexture(SeedTextPlane, (Seed + 1).ToString(), new Color(1f, 1f, 1f, 1f));
        ShowBestPlayerTime();

        InterfaceHelpers.UpdateInterfaceTextTexture(TrackNumberTextPlane, "Track " + (Seed + 1).ToString(), new Color(1f, 1f, 1f, 1f));
    }

    /// <summary>
    /// Applies the same one-step wrap over CarMaterial.Count to the car colour choice, then applies
    /// the chosen material to car 0 at once so the menu car shows it.
    /// </summary>
    private void UpdateCarChoosingCarMaterialNumber(int n)
    {
        if (n < 0)
            n = CarMaterial.Count - 1;
        else if (n > CarMaterial.Count - 1)
            n = 0;

        Car0MaterialNumber = n;

        SetCarMaterial(0, n);
    }

    /// <summary>
    /// Packs the car position into xyz and CarInteractionDistance into w of the _FlatteningPos
    /// shader vector on both grass materials and the bush material. These are single material
    /// objects, so each call overwrites the previous car's value. Update calls this only for cars
    /// without cExternalInput.
    /// </summary>
    private void UpdateObjectsFlatteningOfCar(int cn)
    {
        Vector4 pos = new Vector4(Car[cn].cTransform.position.x, Car[cn].cTransform.position.y, Car[cn].cTransform.position.z, CarInteractionDistance);
        GrassColor1Material.SetVector("_FlatteningPos", pos);
        GrassColor2Material.SetVector("_FlatteningPos", pos);
        BushMaterial.SetVector("_FlatteningPos", pos);
    }

    /// <summary>
    /// Left arrow for the car colour and track choice screens. A release steps the choice down once
    /// and zeroes LeftButtonTime. While the button stays held without a release,
    /// Helpers.TimerUpdated with a 0.2 period against LeftButtonTime gates further steps, which
    /// gives auto-repeat.
    /// </summary>
    private void UpdateLeftButton()
    {
        LeftButtonTransform.gameObject.SetActive(CurrentScreen == MenuScreens.CarChoosing || CurrentScreen == MenuScreens.RaceChoosing);
        if (LeftButtonTransform.gameObject.activeSelf)
        {
            // Drawing button
            float bs = 0.1f;
            Vector2 bSize = new Vector2(bs, bs * ResolutionAspect);
            Vector2 bPosition = new Vector2(bSize.x * 0.5f + InterfaceOffset, 0.5f);

            bool bPress = IsButtonPressed(bSize, bPosition);
            bool bPressing = IsButtonPressed(bSize, bPosition, true);
            if (bPress)
            {
                LeftButtonTime = 0f;

                if (CurrentScreen == MenuScreens.CarChoosing)
                {
                    UpdateCarChoosingCarMaterialNumber(Car0MaterialNumber - 1);
                }
                else if (CurrentScreen == MenuScreens.RaceChoosing)
                {
                    UpdateRaceChoosingSeedNumber(Seed - 1);
                }
            }
            else
            if (bPressing && Helpers.TimerUpdated(ref LeftButtonTime, 0.2f))
            {
                // The repeat branch needs no RaceChoosing test, because the button is active only
                // on CarChoosing and RaceChoosing, so any other case here is RaceChoosing.
                if (CurrentScreen == MenuScreens.CarChoosing)
                {
                    UpdateCarChoosingCarMaterialNumber(Car0MaterialNumber - 1);
                }
                else
                {
                    UpdateRaceChoosingSeedNumber(Seed - 1);
                }
            }

            // Update interface
            InterfaceHelpers.UpdateInterfacePlane(LeftButtonTransform, bPosition, bSize, 10f);
        }
    }

    /// <summary>
    /// Mirrors UpdateLeftButton on the right edge: it steps the colour or track number up, using
    /// the same release-then-repeat scheme with RightButtonTime.
    /// </summary>
    private void UpdateRightButton()
    {
        RightButtonTransform.gameObject.SetActive(CurrentScreen == MenuScreens.CarChoosing || CurrentScreen == MenuScreens.RaceChoosing);
        if (RightButtonTransform.gameObject.activeSelf)
        {
            // Drawing button
            float bs = 0.1f;
            Vector2 bSize = new Vector2(bs, bs * ResolutionAspect);
            Vector2 bPosition = new Vector2(1f - (bSize.x * 0.5f + InterfaceOffset), 0.5f);

            bool bPress = IsButtonPressed(bSize, bPosition);
            bool bPressing = IsButtonPressed(bSize, bPosition, true);
            if (bPress)
            {
                RightButtonTime = 0f;

                if (CurrentScreen == MenuScreens.CarChoosing)
                {
                    UpdateCarChoosingCarMaterialNumber(Car0MaterialNumber + 1);
                }
                else if (CurrentScreen == MenuScreens.RaceChoosing)
                {
                    UpdateRaceChoosingSeedNumber(Seed + 1);
                }
            }
            else
            if (bPressing && Helpers.TimerUpdated(ref RightButtonTime, 0.2f))
            {
                if (CurrentScreen == MenuScreens.CarChoosing)
                {
                    UpdateCarChoosingCarMaterialNumber(Car0MaterialNumber + 1);
                }
                else
                {
                    UpdateRaceChoosingSeedNumber(Seed + 1);
                }
            }

            // Update interface
            InterfaceHelpers.UpdateInterfacePlane(RightButtonTransform, bPosition, bSize, 10f);
            // Turns the placed plane 180 degrees about its local z axis every frame, right after
            // UpdateInterfacePlane.
            RightButtonTransform.Rotate(new Vector3(0f, 0f, 1f), 180f, Space.Self);
        }
    }

    /// <summary>
    /// The home button is shown on CarChoosing, RaceChoosing, RaceStart, Pause and RaceFinish.
    /// </summary>
    private void UpdateHomeButton()
    {
        HomeButtonTransform.gameObject.SetActive(CurrentScreen == MenuScreens.CarChoosing || CurrentScreen == MenuScreens.RaceChoosing || CurrentScreen == MenuScreens.RaceStart || CurrentScreen == MenuScreens.Pause || CurrentScreen == MenuScreens.RaceFinish);
        if (HomeButtonTransform.gameObject.activeSelf)
        {
            // Drawing button
            float bs = 0.1f;
            Vector2 bSize = new Vector2(bs, bs * ResolutionAspect);
            // dif is one button width plus its gap, so the default centre sits one slot left of
            // the top-right corner. That corner is taken by the play button on the choice screens
            // and RaceStart, and by the pause button in Pause.
            float dif = bSize.x + InterfaceOffset;
            Vector2 bPosition = new Vector2(1f - (bSize.x * 0.5f + InterfaceOffset) - dif, 1f - (bSize.y * 0.5f) - InterfaceOffset * ResolutionAspect);
            // On RaceFinish neither of those corner buttons is active, so the home button moves
            // right by dif into the corner itself.
            if (CurrentScreen == MenuScreens.RaceFinish)
                bPosition.x += dif;

            bool bPress = IsButtonPressed(bSize, bPosition);
            if (bPress)
            {
                ButtonSoundPlay(0);

                // Going home returns the car to its menu state with SetCarToMainMenu, hides the
                // race spline if one exists and hides the player's next-checkpoint marker. It also
                // restores the title texture, which the Info screen swaps for InfoScreenTexture.
                CurrentScreen = MenuScreens.MainMenu;

                SetCarToMainMenu();

                if (RaceSplineTransform != null)
                    RaceSplineTransform.gameObject.SetActive(false);

                // Deactivate car widges            
                Car[0].CarNextCheckPointTransform.gameObject.SetActive(false);

                //Restore title screen material picture of title screen
                TitleScreenTransform.renderer.material.mainTexture = TitleScreenTexture;
            }

            // Update interface
            InterfaceHelpers.UpdateInterfacePlane(HomeButtonTransform, bPosition, bSize, 10f);
        }
    }

    /// <summary>
    /// The centre button on RaceGo plays sound 1 when pressed and switches to the countdown screen,
    /// which UpdateRaceStartTimerPlane then runs.
    /// </summary>
    private void UpdateGoButton()
    {
        GoButtonTransform.gameObject.SetActive(CurrentScreen == MenuScreens.RaceGo);
        if (GoButtonTransform.gameObject.activeSelf)
        {
            // Drawing button
            float bs = 0.1f;
            Vector2 bSize = new Vector2(bs, bs * ResolutionAspect);
            Vector2 bPosition = new Vector2(0.5f, 0.5f);

            bool bPress = IsButtonPressed(bSize, bPosition);
            if (bPress)
            {
                ButtonSoundPlay(1);

                CurrentScreen = MenuScreens.RaceStartTimer;
            }

            // Update interface
            InterfaceHelpers.UpdateInterfacePlane(GoButtonTransform, bPosition, bSize, 10f);
        }
    }

    /// <summary>
    /// The forward button in the top-right corner walks the screens CarChoosing, then RaceChoosing,
    /// then RaceStart, then RaceGo.
    /// </summary>
    private void UpdateRacePlayButton()
    {
        RacePlayButtonTransform.gameObject.SetActive(CurrentScreen == MenuScreens.CarChoosing || CurrentScreen == MenuScreens.RaceChoosing || CurrentScreen == MenuScreens.RaceStart);
        if (RacePlayButtonTransform.gameObject.activeSelf)
        {
            // Drawing button
            float bs = 0.1f;
            Vector2 bSize = new Vector2(bs, bs * ResolutionAspect);
            Vector2 bPosition = new Vector2(1f - (bSize.x * 0.5f + InterfaceOffset), 1f - (bSize.y * 0.5f) - InterfaceOffset * ResolutionAspect);

            bool bPress = IsButtonPressed(bSize, bPosition);
            if (bPress)
            {
                ButtonSoundPlay(0);

                if (CurrentScreen == MenuScreens.MainMenu)
                {
                    CurrentScreen = MenuScreens.CarChoosing;
                }
                else
                if (CurrentScreen == MenuScreens.CarChoosing)
                {
                    CurrentScreen = MenuScreens.RaceChoosing;

                    ShowBestPlayerTime();
                }
                else
                if (CurrentScreen == MenuScreens.RaceChoosing)
                {
                    CurrentScreen = MenuScreens.RaceStart;

                    // Builds the race for the chosen Seed before activating the spline and car 0's
                    // checkpoint marker, which UpdateHomeButton hides again when the player
                    // leaves.
                    InstantiateRace(true);

                    RaceSplineTransform.gameObject.SetActive(true);
                    Car[0].CarNextCheckPointTransform.gameObject.SetActive(true);

                    // Create ad bolt
                    ShowLeadBoltAd(1);
                }
                else
                if (CurrentScreen == MenuScreens.RaceStart)
                {
                    CurrentScreen = MenuScreens.RaceGo;
                }
            }

            // Update interface
            InterfaceHelpers.UpdateInterfacePlane(RacePlayButtonTransform, bPosition, bSize, 10f);
        }
    }

    /// <summary>
    /// The title image covers MainMenu and Info, and its tap areas are placed as fractions of the
    /// image.
    /// </summary>
    private void UpdateTitleScreen()
    {
        TitleScreenTransform.gameObject.SetActive((CurrentScreen == MenuScreens.MainMenu || CurrentScreen == MenuScreens.Info));
        if (TitleScreenTransform.gameObject.activeSelf)
        {
            // vh is the image size: full height, and a width of (16/9)/ResolutionAspect that keeps
            // the picture at 16:9. On a 16:9 screen vh.x is 1. On a 4:3 screen, with an aspect of
            // about 1.333, it is about 1.333, so the sides extend past the screen edges.
            Vector2 vh = new Vector2(16f / 9f / ResolutionAspect, 1f);
            // Each tap area's width and x offset from the centre are multiplied by vh.x, so the
            // areas stay over the same spots of the image when its width changes. The y values are
            // fixed fractions of the screen height.
            Vector2 bs = new Vector2(vh.x * 0.14280483f, 0.12890625f);
            Vector2 bp = new Vector2(0.5f + vh.x * 0.16404247f, 0.44270834f);
            Vector2 bsInfo = new Vector2(vh.x * 0.09373856f, 0.16666667f);
            Vector2 bpInfo = new Vector2(0.5f + vh.x * 0.23654339f, 0.1907552f);
            Vector2 bpInfoBack = new Vector2(0.5f + vh.x * 0.29586232f, 0.8333333f);
            Vector2 vhc = new Vector2(0.5f, 0.5f);
            Vector2 bsInfoRate = new Vector2(vh.x * 0.14280483f, 0.12890625f);
            Vector2 bpInfoRate = new Vector2(0.5f + vh.x * 0.0432076f, 0.1907552f);

            // All four tests read the screen as it was at the start of this call. One release
            // therefore cannot move MainMenu to Info and also count as a press of the Info back
            // area.
            bool bPressPlay = (CurrentScreen == MenuScreens.MainMenu) && IsButtonPressed(bs, bp);
            bool bPressInfo = (CurrentScreen == MenuScreens.MainMenu) && IsButtonPressed(bsInfo, bpInfo);
            // The back area on the Info screen reuses the play size bs and leads to CarChoosing,
            // as play does, rather than to MainMenu.
            bool bPressInfoBack = (CurrentScreen == MenuScreens.Info) && IsButtonPressed(bs, bpInfoBack);
            bool bPressInfoRate = (CurrentScreen == MenuScreens.MainMenu) && IsButtonPressed(bsInfoRate, bpInfoRate);
            if (bPressPlay || bPressInfoBack)
            {
                ButtonSoundPlay(0);

                CurrentScreen = MenuScreens.CarChoosing;
            }
            if (bPressInfo)
            {
                ButtonSoundPlay(0);

                CurrentScreen = MenuScreens.Info;
                TitleScreenTransform.renderer.material.mainTexture = InfoScreenTexture;
            }
            // The rate area opens an external store page with Application.OpenURL and leaves the
            // screen unchanged.
            if (bPressInfoRate)
            {
                // Rate (Google Play Market)
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.rallygame");
            }

            InterfaceHelpers.UpdateInterfacePlane(TitleScreenTransform, vhc, vh, 10f);
        }
    }

    /// <summary>
    /// Refreshes every imposter by index. Update calls this only when the ImpostersUpdateTimePeriod
    /// timer fires, and never during Pause.
    /// </summary>
    private void UpdateImposters()
    {
        for (int ii = 0; ii < Imposters.Count; ii++)
            UpdateImposter(ii);
    }

    /// <summary>
    /// Instruction lines appear only on RaceStart, spaced evenly from y 0.875 for the first line
    /// down to 0.125 for the last. With 4 lines the step is 0.75/3 = 0.25, giving 0.875, 0.625,
    /// 0.375 and 0.125. Each plane's size scales with its texture resolution over 1024, so a 512
    /// texture draws at half of InstructionTextPlaneSize.
    /// </summary>
    private void UpdateInstructionTextPlanes()
    {
        for (int ii = 0; ii < InstructionLine.Count; ii++)
        {
            InstructionLineTextPlane[ii].tPlane.gameObject.SetActive(CurrentScreen == MenuScreens.RaceStart);
            if (InstructionLineTextPlane[ii].tPlane.gameObject.activeSelf)
            {
                float vertDefSize = 0.75f / (InstructionLine.Count - 1f);
                InstructionLineTextPlanePosition[ii] = new Vector2(0.5f, vertDefSize * (InstructionLine.Count - 1 - ii) + 0.125f);
                float scale = InstructionLineTextPlane[ii].tResolution / 1024f;
                float scaleSize = InstructionTextPlaneSize * scale;
                InterfaceHelpers.UpdateInterfaceTextPlane(InstructionLineTextPlane[ii], InstructionLineTextPlanePosition[ii], new Vector2(scaleSize, scaleSize * ResolutionAspect), 10f);
            }
        }
    }

    private void UpdateFinishTextPlanes()
    {
        NewRecordFlashingTime += Time.deltaTime;

        for (int ii = 0; ii < FinishTextLine.Count; ii++)
        {
            if (ii != 3)
                FinishTextLineTextPlane[ii].tPlane.gameObject.SetActive(CurrentScreen == MenuScreens.RaceFinish);
            else
            {
                // Blinking effect in choosing screen
                bool f = (CurrentScreen == MenuScreens.RaceFinish || CurrentScreen == MenuScreens.RaceChoosing);
                // While blinking, the line is visible when NewRecordFlashingTime modulo the period
                // falls within the first 75% of the period. With a period of 1 second it shows for
                // 0.75 s and hides for 0.25 s. NewRecordFlashingTime keeps growing, and only the
                // remainder matters.
                if ((CurrentScreen == MenuScreens.RaceChoosing && PlayerTime[Seed] == Mathf.Infinity) || (CurrentScreen == MenuScreens.RaceFinish && NewRecordDone))
                    FinishTextLineTextPlane[ii].tPlane.gameObject.SetActive(f && (NewRecordFlashingTime % NewRecordFlashingTimePeriod) <= NewRecordFlashingTimePeriod * 0.75f);
                else
                    FinishTextLineTextPlane[ii].tPlane.gameObject.SetActive(f);
            }
            if (FinishTextLineTextPlane[ii].tPlane.gameObject.activeSelf)
            {
                float vertDefSize = 0.75f / (FinishTextLine.Count - 1f);
                FinishTextLineTextPlanePosition[ii] = new Vector2(0.5f, vertDefSize * (FinishTextLine.Count - 1 - ii) + 0.125f);
                float scale = FinishTextLineTextPlane[ii].tResolution / 768f;
                float scaleSize = FinishTextTextPlaneSize * scale;
                InterfaceHelpers.UpdateInterfaceTextPlane(FinishTextLineTextPlane[ii], FinishTextLineTextPlanePosition[ii], new Vector2(scaleSize, scaleSize * ResolutionAspect), 10f);
            }
        }
    }

    /// <summary>
    /// Sets Speed to zero for every car with cExternalInput set and leaves the other cars
    /// untouched.
    /// </summary>
    private void ResetOpponentsCarsSpeed()
    {
        for (int ii = 0; ii < Car.Count; ii++)
            if (Car[ii].cExternalInput)
                Car[ii].Speed = 0f;
    }

    /// <summary>
    /// Advances the race music index and wraps it back to 1, never 0, because Update uses
    /// MusicSound[0] as the title music. With 4 clips the sequence runs 1, 2, 3, 1.
    /// </summary>
    private void SetAnotherRaceMusicNumber()
    {
        CurrentRaceMusicNumber++;
        if (CurrentRaceMusicNumber > MusicSound.Length - 1)
            CurrentRaceMusicNumber = 1;
    }

    /// <summary>
    /// Runs the countdown on RaceStartTimer. RaceStartTimerTime falls by the frame time, and its
    /// value truncated to an int is acted on only when Helpers.LastNotEqualCurrent reports a
    /// change. Each new whole number is drawn with a tick sound, and reaching 0 (a time below 1)
    /// starts the race. For example, a timer starting at 3.5 shows 3, 2 and 1, then switches to
    /// Race.
    /// </summary>
    private void UpdateRaceStartTimerPlane()
    {
        if (CurrentScreen == MenuScreens.RaceStartTimer)
        {
            RaceStartTimerTime -= Time.deltaTime;
            int t = (int)RaceStartTimerTime;
            if (Helpers.LastNotEqualCurrent(ref LastRaceStartTimerTime, t))
            {
                if (t == 0)
                {
                    // The music index is advanced here, before the next Update sees the switch to
                    // Race and sets CurrentMusicNumber from CurrentRaceMusicNumber, so each race
                    // plays the next track.
                    CurrentScreen = MenuScreens.Race;

                    // Let the car move
                    SetCarToMainMenu(false);

                    // Set another race music number
                    SetAnotherRaceMusicNumber();

                    // Play button sound
                    ButtonSoundPlay(1);
                }
                else
                {
                    InterfaceHelpers.UpdateInterfaceTextTexture(RaceStartTimerTextPlane, t.ToString(), new Color(1f, 1f, 1f, 1f));

                    // Play button sound
                    ButtonSoundPlay(0);
                }
            }
        }
    }

    /// <summary>
    /// Runs every frame on every screen, for all cars.
    /// </summary>
    private void UpdateCarsShadows()
    {
        for (int ii = 0; ii < Car.Count; ii++)
            UpdateCarShadow(ii);
    }

    /// <summary>
    /// Changes music by fading through silence. A new CurrentMusicNumber sets the target volume to
    /// 0 and stores the old clip's playback time in MusicSoundLastTime. A LastMusicNumber of -1
    /// means nothing has played yet, so nothing is stored. The clip is swapped only in a frame
    /// where the volume is exactly 0; the new clip resumes from its saved time, and the target goes
    /// back to BaseMusicVolume, so each tune continues where it stopped.
    /// </summary>
    private void UpdateMusicVolume()
    {
        if (LastMusicNumber != CurrentMusicNumber)
        {
            MusicVolumeTo = 0f;
            if (LastMusicNumber != -1)
                MusicSoundLastTime[LastMusicNumber] = MusicSoundSource.time;
            LastMusicNumber = CurrentMusicNumber;
        }

        MusicVolume = Helpers.SlowlySetBase(MusicVolume, MusicVolumeTo, Time.deltaTime);
        MusicSoundSource.volume = MusicVolume;
        if (MusicVolume == 0f)
        {
            // Set current music sound
            if (MusicSoundSource.clip != MusicSound[CurrentMusicNumber])
            {
                MusicSoundSource.clip = MusicSound[CurrentMusicNumber];
                MusicSoundSource.time = MusicSoundLastTime[CurrentMusicNumber];
                MusicSoundSource.Play();
            }

            MusicVolumeTo = BaseMusicVolume;
        }
    }

    /// <summary>
    /// Order matters here. The aspect and touch positions are refreshed before any button hit test,
    /// and the screen change handling runs before the buttons, so a button that changes
    /// CurrentScreen is handled on the following frame.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Application.Quit();

        UpdateResolutionAspect();

        if (TouchControlInstantiated)
        {
            // Proccess all touches (Touch Control)
            UpdateTouchPosition();

            TouchControl.UpdateActiveness();
            TouchControl.UpdateTouchControls();
        }

        // Reseeds UnityEngine.Random with the track number every frame, so random draws made after
        // this point repeat the same sequence for a given Seed.
        UnityEngine.Random.seed = Seed;

        // Runs once per change of CurrentScreen. The car is paused on every screen except Race;
        // Race picks CurrentRaceMusicNumber and every other screen picks music 0. Then the pause
        // and finish effects react to the new state.
        if (Helpers.LastNotEqualCurrent(ref LastScreen, CurrentScreen))
        {
            bool bRace = CurrentScreen == MenuScreens.Race;
            PauseCar(!bRace);

            if (bRace)
                CurrentMusicNumber = CurrentRaceMusicNumber;
            else
                CurrentMusicNumber = 0; // Title Screen music

            UpdatePauseEffect();
            UpdateRaceFinishEffect();
        }

        UpdatePauseButton();
        UpdateRepeatButton();
        UpdateLeftButton();
        UpdateRightButton();
        UpdateHomeButton();
        UpdateRacePlayButton();
        UpdateGoButton();

        UpdateTitleScreen();
        UpdateInstructionTextPlanes();
        UpdateFinishTextPlanes();
        UpdateRaceStartTimerPlane();

        // hh is half a text line, and the race HUD stacks in the top-left corner with downward
        // offsets in steps of hh. The race timer and time to beat sit on the top row, the place
        // and first-place timer half a line lower, the track one line lower and the level one and
        // a half lines lower.
        float hh = SymbolHeight * 0.5f;
        // The first-place timer shows only while PlaceNumber is 1, and the time to beat shows only
        // once PlayerTime holds a value for this Seed.
        InterfaceHelpers.UpdateTextPlane(CarTimerTextPlane, CurrentScreen == MenuScreens.Race && PlaceNumber == 1, new Vector2(CarTimerTextPlane.tSize * 0.5f + InterfaceOffset + PlaceNumberTextPlane.tSize, 1f - ((CarTimerTextPlane.tSize * 0.5f + InterfaceOffset + hh) * ResolutionAspect)));
        InterfaceHelpers.UpdateTextPlane(TimeToBeatTextPlane, CurrentScreen == MenuScreens.Race && PlayerTime[Seed] != Mathf.Infinity, new Vector2(TimeToBeatTextPlane.tSize * 0.5f + InterfaceOffset + RaceTimerTextPlane.tSize, 1f - ((TimeToBeatTextPlane.tSize * 0.5f + InterfaceOffset) * ResolutionAspect)));
        InterfaceHelpers.UpdateTextPlane(RaceTimerTextPlane, CurrentScreen == MenuScreens.Race, new Vector2(RaceTimerTextPlane.tSize * 0.5f + InterfaceOffset, 1f - ((RaceTimerTextPlane.tSize * 0.5f + InterfaceOffset) * ResolutionAspect)));
        InterfaceHelpers.UpdateTextPlane(TrackNumberTextPlane, CurrentScreen == MenuScreens.Race, new Vector2(TrackNumberTextPlane.tSize * 0.5f + InterfaceOffset, 1f - ((TrackNumberTextPlane.tSize * 0.5f + InterfaceOffset + hh * 2f) * ResolutionAspect)));
        InterfaceHelpers.UpdateTextPlane(LevelNumberTextPlane, CurrentScreen == MenuScreens.Race, new Vector2(LevelNumberTextPlane.tSize * 0.5f + InterfaceOffset, 1f - ((LevelNumberTextPlane.tSize * 0.5f + InterfaceOffset + hh * 3f) * ResolutionAspect)));
        InterfaceHelpers.UpdateTextPlane(PlaceNumberTextPlane, CurrentScreen == MenuScreens.Race, new Vector2(PlaceNumberTextPlane.tSize * 0.5f + InterfaceOffset, 1f - ((PlaceNumberTextPlane.tSize * 0.5f + InterfaceOffset + hh) * ResolutionAspect)));

        InterfaceHelpers.UpdateTextPlane(RaceStartTimerTextPlane, CurrentScreen == MenuScreens.RaceStartTimer, new Vector2(0.5f, 0.5f));
        InterfaceHelpers.UpdateTextPlane(CarChooseTextPlane, CurrentScreen == MenuScreens.CarChoosing, new Vector2(CarChooseTextPlane.tSize * 0.5f + InterfaceOffset, 1f - ((CarChooseTextPlane.tSize * 0.5f + InterfaceOffset) * ResolutionAspect)));
        InterfaceHelpers.UpdateTextPlane(RaceChooseTextPlane, CurrentScreen == MenuScreens.RaceChoosing, new Vector2(RaceChooseTextPlane.tSize * 0.5f + InterfaceOffset, 1f - ((RaceChooseTextPlane.tSize * 0.5f + InterfaceOffset) * ResolutionAspect)));

        InterfaceHelpers.UpdateTextPlane(GoTextPlane, CurrentScreen == MenuScreens.RaceGo, new Vector2(0.5f, 0.5f));

        InterfaceHelpers.UpdateTextPlane(SeedTextPlane, CurrentScreen == MenuScreens.RaceChoosing, new Vector2(0.5f, 0.5f));

        UpdateMusicVolume();
        UpdateCarsShadows();

        // Race-only work. The timer textures are redrawn only when the whole-second count changes,
        // not every frame.
        if (CurrentScreen == MenuScreens.Race)
        {
            if (RaceSplineTransform != null)
            {
                // Time
                CarPassedSeconds += Time.deltaTime;
                int cs = (int)CarPassedSeconds;
                if (Helpers.LastNotEqualCurrent(ref LastCarSecondsInt, cs))
                    InterfaceHelpers.UpdateInterfaceTextTexture(RaceTimerTextPlane, GetSecondsFormattedString(CarPassedSeconds), new Color(1f, 1f, 1f, 1f));

                // Car0TimerOfBeingFirst is updated further down in this block, so its display
                // reflects the previous frame's value.
                int cs0 = (int)Car0TimerOfBeingFirst;
                if (Helpers.LastNotEqualCurrent(ref LastCar0TimerOfBeingFirstInt, cs0))
                    InterfaceHelpers.UpdateInterfaceTextTexture(CarTimerTextPlane, GetSecondsFormattedString(Car0TimerOfBeingFirst), new Color(1f, 1f, 1f, 1f));

                for (int ii = 0; ii < Car.Count; ii++)
                    UpdateCarInput(ii);
            }

            // Cars
            for (int ii = 0; ii < Car.Count; ii++)
            {
                // Checkpoint markers, grass flattening and the nearby-object bookkeeping run only
                // for cars without cExternalInput.
                if (!Car[ii].cExternalInput)
                    Helpers.LookAtCameraWithConstantView(ref Car[ii].CarNextCheckPointTransform, Camera.main);

                // Cars
                UpdateCar(ii);

                if (!Car[ii].cExternalInput)
                    UpdateObjectsFlatteningOfCar(ii);

                if (!Car[ii].cExternalInput)
                {
                    CarSquareNumber[ii] = GetSquareNumber(Car[ii].cTransform.position);
                    // A car's tree, animal and bush lists are rebuilt only when GetSquareNumber
                    // places it in a different square, not every frame.
                    if (LastCarSquareNumber[ii] != CarSquareNumber[ii])
                    {
                        LastCarSquareNumber[ii] = CarSquareNumber[ii];

                        UpdateTreesNumbersListInCarSquares(ii);
                        UpdateAnimalsNumbersListInCarSquares(ii);

                        UpdateBushesNumbersListInCarSquares(ii);
                    }

                    // Update bush rustle
                    if (Helpers.TimerUpdated(ref BushRustleUpdateTime, BushRustleUpdateTimePeriod))
                        UpdateBush(ii);
                }
            }
            // Update Trees colliders
            if (Helpers.TimerUpdated(ref TreesAndAnimalsCollidersUpdateTime, TreesAndAnimalsCollidersUpdateTimePeriod))
                for (int ii = 0; ii < Car.Count; ii++)
                    if (!Car[ii].cExternalInput)
                    {
                        UpdateTreeCollider(ii);
                        UpdateAnimalCollider(ii);
                    }

            // Race Finish

            UpdateRaceSpline();

            // Places
            if (Helpers.TimerUpdated(ref PlacesUpdateTime, PlacesUpdateTimePeriod))
                PlaceNumber = GetCarPlace(0);
            // PlaceNumber is recomputed only when the PlacesUpdateTimePeriod timer fires, and the
            // place text is rebuilt only when that number changes.
            if (Helpers.LastNotEqualCurrent<int>(ref LastPlaceNumber, PlaceNumber))
                InterfaceHelpers.UpdateInterfaceTextTexture(PlaceNumberTextPlane, "Place " + PlaceNumber.ToString(), new Color(1f, 1f, 1f, 1f));

            // Winning means staying in first place without a break: the timer grows while
            // PlaceNumber is 1 and drops to 0 on any other place. Once it reaches
            // CarTimerForBeingFirstTime, the race ends with the checkpoint sound and the
            // RaceFinish screen; car 0's engine and skid audio are paused and its body colour is
            // set to white.
            if (PlaceNumber == 1)
                Car0TimerOfBeingFirst += Time.deltaTime;
            else
                Car0TimerOfBeingFirst = 0f;

            if (Car0TimerOfBeingFirst >= CarTimerForBeingFirstTime)
            {
                Car0TimerOfBeingFirst = 0f;

                CheckPointSoundSource.clip = CheckPoint2Sound;
                CheckPointSoundSource.Play();

                // Finish race
                CurrentScreen = MenuScreens.RaceFinish;

                // Stop car sounds
                Car[0].cSound.EngineAudio.Pause();
                Car[0].cSound.SkidAudio.Pause();

                // Blending of car color
                Car[0].CarBody.renderer.sharedMaterial.color = new Color(1f, 1f, 1f, 1f);

                // Create ad bolt
                ShowLeadBoltAd(1);
            }
        }

        if (CurrentScreen != MenuScreens.Pause)
        {
            // The camera, sky and imposters freeze while paused. UpdateCamera receives true on the
            // main menu and on the two choice screens.
            UpdateCamera(0, CurrentScreen == MenuScreens.MainMenu || CurrentScreen == MenuScreens.CarChoosing || CurrentScreen == MenuScreens.RaceChoosing);

            // Sky
            UpdateSky();

            // Update Imposters
            if (Helpers.TimerUpdated(ref ImpostersUpdateTime, ImpostersUpdateTimePeriod))
                UpdateImposters();
        }
    }
}
