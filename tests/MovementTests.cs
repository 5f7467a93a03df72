/*
 * Checks player walking, sprinting, jumping and mouse look in Level1 by holding or pressing keys
 * and moving the mouse, then reading the motor's velocity, grounded flag, position and camera
 * angles, and the sounds played on the player. The jump-timing tests press Space in the frame a
 * condition first holds, so Game.FrameUntil sets exactly when each press lands.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J2 walking, sprinting and jumping; J3 mouse look.</summary>
public class MovementTests
{
    /// <summary>
    /// Sound counts build up over the run, so tests compare them with values noted before an action
    /// or with running totals.
    /// </summary>
    static int Count(string sound) => Game.Sounds(Game.Player).Count(s => s == sound);

    [Fact]
    public void WalkSprintAndJumpWithTheirSounds()
    {
        Game.PlayLevel1();
        Engine.Hold(KeyCode.D);
        Engine.Wait(0.4f);
        // Walking moves at 6 along x, and adding Shift raises the speed to 9.
        Assert.Equal(6f, Game.Motor.Velocity.x, 2);
        Engine.Hold(KeyCode.LeftShift);
        Engine.Wait(0.3f);
        Assert.Equal(9f, Game.Motor.Velocity.x, 2);
        Assert.True(Count("Footstep1") + Count("Footstep2") >= 2);
        Engine.Release(KeyCode.D, KeyCode.LeftShift);
        Engine.Wait(0.5f);
        // Within half a second of release the player must be fully at rest.
        Assert.Equal(0f, Game.Motor.Velocity.magnitude, 3);

        int landings = Count("Land");
        Engine.Press(KeyCode.Space);
        // Leaving the ground and the jump sound both happen in the same press.
        Assert.False(Game.Motor.IsGrounded);
        Assert.Equal(1, Count("Jump"));
        float top = 0f;
        // Tracks the highest y until landing; the peak must lie between 1.2 and 1.4.
        Game.FrameUntil(() => { top = Mathf.Max(top, Game.Position.y); return Game.Motor.IsGrounded; });
        Assert.InRange(top, 1.2f, 1.4f);
        // The land sound is checked one frame after grounding.
        Engine.Frame();
        Assert.Equal(landings + 1, Count("Land"));
    }

    [Fact]
    public void AJumpStillCountsJustAfterLeavingTheGroundButNotLater()
    {
        Game.PlayLevel1();
        Engine.Press(KeyCode.Space);
        // A second press while airborne must not jump again.
        Engine.Press(KeyCode.Space);
        Assert.Equal(1, Count("Jump"));
        Game.FrameUntil(() => Game.Motor.IsGrounded);

        var platform = Engine.Find("TrapPlatform");
        // Walking to x 41 makes the trap platform vanish; a press 0.2 s after that must not jump,
        // so the player is still falling.
        Game.WalkTo(41f);
        Game.FrameUntil(() => !platform.activeSelf);
        Engine.Wait(0.2f);
        Engine.Press(KeyCode.Space);
        Assert.True(Game.Motor.Velocity.y < 0f);

        Game.FrameUntil(() => Game.Motor.IsGrounded);
        // After Escape and a 1.5 s wait the walk is repeated, and a press in the frame the
        // platform vanishes must jump, lifting vertical speed above 4.
        Engine.Press(KeyCode.Escape);
        Engine.Wait(1.5f);
        Game.WalkTo(41f);
        Game.FrameUntil(() => !platform.activeSelf);
        Engine.Press(KeyCode.Space);
        Assert.True(Game.Motor.Velocity.y > 4f);
    }

    [Fact]
    public void APressJustBeforeLandingJumpsOnLandingButAnEarlierOneDoesNot()
    {
        Game.PlayLevel1();
        Engine.Press(KeyCode.Space);
        Game.FrameUntil(() => Game.Motor.Velocity.y < 0f && Game.Position.y < 1f);
        // Pressed while falling below y 1, which is too early, so landing gives no jump and the
        // count stays 1.
        Engine.Press(KeyCode.Space);
        Game.FrameUntil(() => Game.Motor.IsGrounded);
        Engine.Wait(0.2f);
        Assert.Equal(1, Count("Jump"));

        Engine.Press(KeyCode.Space);
        Game.FrameUntil(() => Game.Motor.Velocity.y < 0f && Game.Position.y < 0.25f);
        // Pressed below y 0.25, so a jump happens on landing: one count from the press that left
        // the ground and one from the landing jump make 3.
        Engine.Press(KeyCode.Space);
        Engine.Wait(0.2f);
        Assert.Equal(3, Count("Jump"));
        Assert.True(Game.Position.y > 0.5f);
    }

    [Fact]
    public void MouseTurnsTheBodyClampsThePitchAndSprintSwaysTheCamera()
    {
        Game.PlayLevel1();
        Transform camera = Game.Motor.cam.transform;
        Engine.MoveMouse(10f, 0f);
        Engine.Frame();
        // 10 mouse units turn the body 20 degrees, so each unit gives 2 degrees.
        Assert.Equal(20f, Game.Player.transform.eulerAngles.y, 2);
        Engine.MoveMouse(0f, 100f);
        Engine.Frame();
        // 100 units up shows 320, which is -40; 200 units back clamps at 30; then 15 units at 2
        // degrees each bring 30 back to 0.
        Assert.Equal(320f, camera.localEulerAngles.x, 2);
        Engine.MoveMouse(0f, -200f);
        Engine.Frame();
        Assert.Equal(30f, camera.localEulerAngles.x, 2);
        Engine.MoveMouse(0f, 15f);
        Engine.Frame();
        Assert.Equal(0f, camera.localEulerAngles.x, 2);

        Engine.Hold(KeyCode.D, KeyCode.LeftShift);
        Engine.Wait(0.2f);
        float sway = camera.localEulerAngles.x;
        // Angles wrap, so a sway in either direction is any value away from both 0 and 360.
        Assert.True(sway > 0.01f && sway < 359.99f);
        Engine.Release(KeyCode.D, KeyCode.LeftShift);
        Engine.Wait(0.3f);
        Assert.Equal(0f, camera.localEulerAngles.x, 2);
    }
}
