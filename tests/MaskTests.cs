/*
 * Checks the mask system as a player meets it: wearing and removing masks by number keys, the
 * panel naming the worn mask, the switch cooldown, unlocking, each mask's ability, hacking
 * devices, picking masks up from stands and inspecting. Most tests start in Level2 through
 * Game.PlayLevel2, where every mask is unlocked. The unlock and pickup tests start in Level1,
 * where key 1 wears nothing until a mask is unlocked. Results are read from MaskManager and
 * FPSMotor fields, Animator triggers, the clips the sources on an object played, UI components and
 * labels. Slots count from zero: key 1 wears slot 0, key 5 removes the mask, and index -1 means
 * none is worn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>J4 wearing masks, J5–J8 their abilities, J9 pickups, J10 inspecting.</summary>
public class MaskTests
{
    /// <summary>
    /// Both are read afresh from the current player on each use, because every test builds a new
    /// run.
    /// </summary>
    static MaskManager Masks => Game.Masks;
    static FPSMotor Motor => Game.Motor;

    [Fact]
    public void KeysWearMasksWithSoundAnimationAndThePanel()
    {
        Game.PlayLevel2();
        // Key 1 wears slot 0 at once and starts its sound and the wear animation, but the panel
        // stays hidden until the animation ends.
        Engine.Press(KeyCode.Alpha1);
        Assert.Equal(0, Masks.CurrentMaskIndex);
        Assert.Contains("DashSwitch", Game.Sounds(Game.Player));
        Assert.Contains("WearMask", Game.Get<Animator>("Arms").TriggersSet);
        Assert.Equal(0f, Game.Get<CanvasGroup>("MaskPanel").alpha);

        // The hand-held mask shows 1.1 s in and is gone by 1.6 s, by which time the panel has
        // faded fully in.
        Engine.Wait(1.1f);
        Assert.True(Game.Active("HandMask0"));
        Engine.Wait(0.5f);
        Assert.False(Game.Active("HandMask0"));
        Assert.Equal(1f, Game.Get<CanvasGroup>("MaskPanel").alpha);
        Assert.Equal("冲刺面具", Game.Get<Text>("MaskName").text);
        Assert.Equal("DashFrame", Game.Get<Image>("MaskFrame").sprite.name);
        Assert.Equal("DashIcon", Game.Get<Image>("MaskIcon").sprite.name);

        // Key 5 takes the mask off and plays MaskOff.
        Engine.Press(KeyCode.Alpha5);
        Assert.Equal(-1, Masks.CurrentMaskIndex);
        Assert.Contains("MaskOff", Game.Sounds(Game.Player));
    }

    [Fact]
    public void TheMaskPanelSwapsAtOnceWhileShownAndFadesOutAfterItsTimeOrOnUnequip()
    {
        Game.PlayLevel2();
        var panel = Game.Get<CanvasGroup>("MaskPanel");
        Engine.Press(KeyCode.Alpha1);
        // At 1.15 s the panel is partway through its fade, and by 1.35 s it is fully shown.
        Engine.Wait(1.15f);
        Assert.InRange(panel.alpha, 0.01f, 0.99f);
        Engine.Wait(0.2f);
        Assert.Equal(1f, panel.alpha);
        // Switching while the panel is shown swaps its text at once, with no new fade. The panel
        // then fades out on its own within 2.3 s.
        Engine.Press(KeyCode.Alpha2);
        Assert.Equal(1f, panel.alpha);
        Assert.Equal("重力面具", Game.Get<Text>("MaskName").text);
        Engine.Wait(2.3f);
        Assert.Equal(0f, panel.alpha);

        Engine.Press(KeyCode.Alpha1);
        Engine.Wait(1.4f);
        // Removing the mask 1.4 s into a new wear leaves the panel hidden 0.3 s later.
        Engine.Press(KeyCode.Alpha5);
        Engine.Wait(0.3f);
        Assert.Equal(0f, panel.alpha);
    }

    [Fact]
    public void SwitchingWaitsForTheCooldownAndIgnoresTheWornSlot()
    {
        Game.PlayLevel2();
        Engine.Press(KeyCode.Alpha1);
        // The second key lands inside the cooldown started by the first, so slot 0 stays worn.
        Engine.Press(KeyCode.Alpha2);
        Assert.Equal(0, Masks.CurrentMaskIndex);
        Engine.Wait(1f);
        // Pressing the key of the mask already worn is ignored and starts no new cooldown.
        Engine.Press(KeyCode.Alpha1);
        Assert.False(Masks.IsOnCooldown);
        Engine.Press(KeyCode.Alpha2);
        Assert.Equal(1, Masks.CurrentMaskIndex);
        // Key 5 right after the switch to slot 1 falls inside the new cooldown and is refused.
        Engine.Press(KeyCode.Alpha5);
        Assert.Equal(1, Masks.CurrentMaskIndex);
        Engine.Wait(1f);
        // Once the cooldown has passed, removing the gravity mask puts the motor's gravity
        // multiplier back to 1.
        Engine.Press(KeyCode.Alpha5);
        Assert.Equal(-1, Masks.CurrentMaskIndex);
        Assert.Equal(1f, Motor.gravityMultiplier);
    }

    [Fact]
    public void OnlyUnlockedSlotsCanBeWornAndEachUnlocksOnce()
    {
        Game.PlayLevel1();
        var unlocks = Game.Player.GetComponent<MaskUnlockManager>();
        var raised = new List<int>();
        unlocks.OnMaskUnlocked += raised.Add;
        // No slot starts unlocked here, so key 1 wears nothing.
        Engine.Press(KeyCode.Alpha1);
        Assert.Equal(-1, Masks.CurrentMaskIndex);

        // OnMaskUnlocked is raised once per slot. The repeated 2, slot 4 (past slots 0–3) and -1
        // raise nothing.
        unlocks.UnlockMask(2);
        unlocks.UnlockMask(2);
        unlocks.UnlockMask(4);
        unlocks.UnlockMask(-1);
        Assert.Equal(new[] { 2 }, raised);
        Engine.Press(KeyCode.Alpha3);
        Assert.Equal(2, Masks.CurrentMaskIndex);

        // UnlockAllMasks raises the event only for slots still locked, in order, so 0, 1 and 3
        // follow 2. ResetUnlocks then clears all of them without raising it.
        unlocks.UnlockAllMasks();
        Assert.Equal(new[] { 2, 0, 1, 3 }, raised);
        unlocks.ResetUnlocks();
        Assert.Equal(0, unlocks.GetUnlockedCount());
        Assert.Equal(4, raised.Count);
    }

    [Fact]
    public void DashMaskDashesHorizontallyWithAShakeAndTheMomentumDecays()
    {
        Game.PlayLevel2();
        Game.Wear(0);
        // One E press with the dash mask gives a forward speed over 20 while the height stays at
        // 0, tilts the camera's pitch and plays Dash. The speed has decayed to nothing within 1.5
        // s.
        Engine.Press(KeyCode.E);
        Assert.True(Motor.Velocity.z > 20f);
        Assert.Equal(0f, Game.Position.y, 3);
        Assert.NotEqual(0f, Motor.cam.transform.localEulerAngles.x);
        Assert.Contains("Dash", Game.Sounds(Game.Player));
        Engine.Wait(1.5f);
        Assert.Equal(0f, Motor.Velocity.magnitude, 3);

        while (DialogueManager.Instance.IsDialogueActive) Engine.Press(KeyCode.Space);
        // Any dialogue still open is first advanced with Space. Then a 20-unit-wide wall 3 ahead
        // stops a diagonal 0.3 s dash: after the dash, x no longer changes.
        var wall = new GameObject("Wall");
        wall.AddComponent<BoxCollider>().size = new Vector3(20f, 4f, 1f);
        wall.transform.position = Game.Position + new Vector3(0f, 1f, 3f);
        Motor.Dash(new Vector3(1f, 0f, 1f), 24f, 0.3f);
        Engine.Wait(0.3f);
        float x = Game.Position.x;
        Engine.Wait(0.5f);
        Assert.Equal(x, Game.Position.x, 2);
    }

    [Fact]
    public void DashWaitsForItsCooldownAndSpendsAirCharges()
    {
        Game.PlayLevel2();
        int dashes = 0;
        Motor.Dashed += () => dashes++;
        // The slot's asset is changed in place. With dashSpeed 2 each dash moves the player
        // little.
        var dash = (DashMaskAsset)Masks.slots[0];
        dash.dashSpeed = 2f;
        Game.Wear(0);
        // The second E falls inside the cooldown and is refused, so Dashed fires once. By the
        // third press, 3 s later, the cooldown has run out.
        Engine.Press(KeyCode.E);
        Engine.Press(KeyCode.E);
        Assert.Equal(1, dashes);
        Engine.Wait(3f);
        Engine.Press(KeyCode.E);
        Assert.Equal(2, dashes);

        // With no cooldown, one jump allows a single air dash; the second E in the air is refused.
        dash.dashCooldown = 0f;
        Engine.Wait(3f);
        Engine.Press(KeyCode.Space);
        Engine.Press(KeyCode.E);
        Engine.Press(KeyCode.E);
        Assert.Equal(3, dashes);
        // Landing restores the air charge, so the next jump allows a dash again.
        Assert.True(Game.FrameUntil(() => Motor.IsGrounded));
        Engine.Press(KeyCode.Space);
        Engine.Press(KeyCode.E);
        Assert.Equal(4, dashes);
    }

    [Fact]
    public void GravityMaskLowersGravityAndHoldingSpaceWhileFallingGlides()
    {
        Game.PlayLevel2();
        Game.Wear(1);
        // Wearing the gravity mask sets the multiplier to 0.45.
        Assert.Equal(0.45f, Motor.gravityMultiplier, 3);
        Engine.Press(KeyCode.Space);
        Game.FrameUntil(() => Motor.Velocity.y < 0f);
        // Holding Space once the player is falling lowers the multiplier to 0.15 and plays the
        // Glide clip.
        Engine.Hold(KeyCode.Space);
        Engine.Wait(0.1f);
        Assert.Equal(0.15f, Motor.gravityMultiplier, 3);
        Assert.Contains("Glide", Game.Sounds(Game.Player));
        // Single also asserts that the player has exactly one looping source, the glide sound.
        var glide = Game.Player.GetComponentsInChildren<AudioSource>().Single(s => s.loop);
        Assert.True(glide.isPlaying);
        // Landing ends the glide: the multiplier goes back to 0.45 and the loop stops.
        Game.FrameUntil(() => Motor.IsGrounded);
        Engine.Wait(0.1f);
        Assert.Equal(0.45f, Motor.gravityMultiplier, 3);
        Assert.False(glide.isPlaying);
    }

    [Fact]
    public void GravityMultiplierIsClampedSoTheGlideNeverReachesZero()
    {
        Game.PlayLevel2();
        // SetGravityMultiplier clamps to 0.05–3, so 10 gives 3 and 0 gives 0.05.
        Motor.SetGravityMultiplier(10f);
        Assert.Equal(3f, Motor.gravityMultiplier);
        Motor.SetGravityMultiplier(0f);
        Assert.Equal(0.05f, Motor.gravityMultiplier);

        Game.Wear(1);
        // With holdGravityBoost at 0.2, the glide's multiplier is checked against the motor's
        // lower clamp below.
        Motor.holdGravityBoost = 0.2f;
        Engine.Press(KeyCode.Space);
        Game.FrameUntil(() => Motor.Velocity.y < 0f);
        Engine.Hold(KeyCode.Space);
        Engine.Wait(0.1f);
        // The glide's 0.01 floor sits under the motor's own 0.05 clamp.
        Assert.Equal(0.05f, Motor.gravityMultiplier, 4);
    }

    [Fact]
    public void JumpMaskAddsAnAirJumpWithAShake()
    {
        Game.PlayLevel2();
        // Peak jumps, presses Space again 0.3 s into the air and tracks the highest y until
        // landing. Without an air jump, the second press does nothing.
        float Peak()
        {
            float top = 0f;
            Engine.Press(KeyCode.Space);
            Engine.Wait(0.3f);
            Engine.Press(KeyCode.Space);
            Game.FrameUntil(() => { top = Mathf.Max(top, Game.Position.y); return Motor.IsGrounded; });
            return top;
        }
        // Without the jump mask the peak is a single jump, between 1.2 and 1.4 high.
        Assert.InRange(Peak(), 1.2f, 1.4f);
        int airJumps = 0;
        Motor.AirJumped += () => airJumps++;
        // With slot 3 worn, the second press is an air jump, which lifts the peak above 2 and
        // fires AirJumped once.
        Game.Wear(3);
        Assert.True(Peak() > 2f);
        Assert.Equal(1, airJumps);
    }

    [Fact]
    public void HackMaskHighlightsADeviceAndEGrantsItsBoostOnce()
    {
        Game.PlayLevel2();
        // At z 27.3 the player is close enough to JumpDevice that wearing the hack mask changes it
        // to its highlight colour.
        Game.WalkTo(27.3f);
        var device = Game.Get<HackableBoost>("JumpDevice");
        var color = device.GetComponent<Renderer>().material;
        Assert.Equal(device.normalColor, color.color);
        Game.Wear(2);
        Assert.Equal(device.highlightColor, color.color);

        // E hacks the device. The jump boost is set with one extra air jump, the device takes its
        // hacked colour, a label appears and HackFeedbackManager plays JumpBoost. The label is
        // gone 2.6 s later.
        Engine.Press(KeyCode.E);
        Assert.Equal((int)HackableBoost.BoostType.JumpBoost, Motor.currentBoostType);
        Assert.Equal(1, Motor.TotalExtraAirJumps);
        Assert.Equal(device.hackedColor, color.color);
        Assert.Contains("已获得：跳跃强化", Engine.Labels);
        Assert.Contains("JumpBoost", Game.Sounds(Engine.Find("HackFeedbackManager")));
        Engine.Wait(2.6f);
        Assert.Empty(Engine.Labels);
    }

    [Fact]
    public void AHackedDeviceRefusesASecondHackAndANewBoostReplacesTheOldUntilItExpires()
    {
        Game.PlayLevel2();
        Game.WalkTo(27.3f);
        Game.Wear(2);
        // A second E on the same device plays nothing, so only one clip is on record.
        Engine.Press(KeyCode.E);
        Engine.Press(KeyCode.E);
        Assert.Single(Game.Sounds(Engine.Find("HackFeedbackManager")));

        // DashDevice's boost is cut to 2 s. At the 2 degrees per unit seen in the inspect test,
        // -13.5 units turn the view -27 degrees, onto that device.
        Game.Get<HackableBoost>("DashDevice").boostDuration = 2f;
        Engine.MoveMouse(-13.5f, 0f);
        Engine.Wait(0.1f);
        // The dash boost replaces the jump boost: dashSpeedBoost is 6 and the extra air jump is
        // gone. After 2 s the boost expires and both values clear.
        Engine.Press(KeyCode.E);
        Assert.Equal((int)HackableBoost.BoostType.DashBoost, Motor.currentBoostType);
        Assert.Equal(6f, Motor.dashSpeedBoost);
        Assert.Equal(0, Motor.TotalExtraAirJumps);
        Engine.Wait(2.1f);
        Assert.Equal(0, Motor.currentBoostType);
        Assert.Equal(0f, Motor.dashSpeedBoost);
    }

    [Fact]
    public void NearAStandThePromptShowsAndEPicksTheMaskUp()
    {
        Game.PlayLevel1();
        // Stand 0's prompt and highlight show only once the player reaches z 5.5.
        Assert.False(Game.Active("Prompt0"));
        Game.WalkTo(5.5f);
        Assert.True(Game.Active("Prompt0"));
        Assert.True(Game.Active("Highlight0"));
        // E plays Pickup. The mask stays visible during the animation, and it and its prompt are
        // gone by 0.6 s.
        Engine.Press(KeyCode.E);
        Assert.Contains("Pickup", Game.Get<Animator>("Arms").TriggersSet);
        Assert.True(Game.Active("Mask0"));
        Engine.Wait(0.6f);
        Assert.False(Game.Active("Mask0"));
        Assert.False(Game.Active("Prompt0"));
        // The pickup unlocks slot 0, so key 1 can now wear it.
        Assert.True(Game.Player.GetComponent<MaskUnlockManager>().IsMaskUnlocked(0));
        Engine.Press(KeyCode.Alpha1);
        Assert.Equal(0, Masks.CurrentMaskIndex);
    }

    [Fact]
    public void YInspectsTheWornMaskWithLookLockedAndAPressDuringTheWearAnimationWaitsForItsEnd()
    {
        Game.PlayLevel2();
        Engine.Press(KeyCode.Alpha1);
        Engine.Wait(0.5f);
        // Y half a second into the wear is not acted on yet. Once the wear ends, the inspect
        // begins and the hands give way to the inspected mask.
        Engine.Press(KeyCode.Y);
        Assert.False(Masks.IsInspecting);
        Engine.Wait(1.1f);
        Assert.True(Masks.IsInspecting);
        Assert.True(Game.Active("InspectHandMask0"));
        Assert.False(Game.Active("Hands"));
        // Look is locked while inspecting, so the mouse leaves the yaw at 0.
        Engine.MoveMouse(20f, 0f);
        Engine.Frame();
        Assert.Equal(0f, Game.Player.transform.eulerAngles.y);

        // Y again ends the inspect and brings back the hands. The same 20 units now turn the yaw
        // to 40, two degrees per unit.
        Engine.Press(KeyCode.Y);
        Assert.False(Masks.IsInspecting);
        Assert.False(Game.Active("InspectHandMask0"));
        Assert.True(Game.Active("Hands"));
        Engine.MoveMouse(20f, 0f);
        Engine.Frame();
        Assert.Equal(40f, Game.Player.transform.eulerAngles.y, 2);

        var animator = Game.Player.GetComponent<PlayerAnimator>();
        Engine.Press(KeyCode.Alpha2);
        Engine.Wait(0.5f);
        // After PlayerAnimator is turned off and on half a second into the next wear, Y starts the
        // inspect at once instead of waiting for that wear to end.
        animator.enabled = false;
        animator.enabled = true;
        Engine.Press(KeyCode.Y);
        Assert.True(Masks.IsInspecting);
    }
}
