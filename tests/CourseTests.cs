/*
 * Checks the pieces of the course by playing Level1 or Level2 through the Game helpers, reading
 * positions, active flags, component fields, played clips, log text and on-screen labels after key
 * presses and simulated waits. Each test begins its own run through Game.PlayLevel1 or
 * Game.PlayLevel2, which reset the engine, clear the log and come in from the main menu, so
 * nothing carries over between tests. The attribute in Game makes the tests run one at a time.
 * Most asserts bracket a timing between two waits, so they depend on the fade, delay and cooldown
 * values set in the level.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>J11 checkpoints and respawn, J12 and J13 traps, J16 dialogue, J18 scenery.</summary>
public class CourseTests
{
    /// <summary>
    /// Spots a respawn by the line the game writes to Game.Log. OpenMenu clears that log at the
    /// start of every run, so only respawns from the current test count.
    /// </summary>
    static bool Respawned() => Game.Log.ToString().Contains("玩家已重生到");

    [Fact]
    public void TouchingTheCheckpointActivatesItAndRespawnFadesBackToIt()
    {
        Game.PlayLevel1();
        // Walking past z 36.5 carries the player through the checkpoint, whose respawn spot the
        // later asserts place at (0, 0, 36).
        Game.WalkTo(36.5f);
        var checkpoint = Game.Get<Checkpoint>("Checkpoint");
        Assert.True(checkpoint.IsActive);
        Assert.True(Game.Active("CheckpointLit"));
        Assert.False(Game.Active("CheckpointDim"));
        // The activation sound is played at a point rather than by a source on an object, so it is
        // looked for in AudioSource.ClipsPlayedAtPoint.
        Assert.Contains("CheckpointOn", AudioSource.ClipsPlayedAtPoint.Select(c => c.name));

        Game.WalkTo(39f);
        // Escape starts a respawn. Half a second in, the fader stands fully opaque; a second later
        // it is clear again and the player already stands at the checkpoint.
        Engine.Press(KeyCode.Escape);
        Engine.Wait(0.5f);
        Assert.Equal(1f, ScreenFader.Instance.canvasGroup.alpha);
        Engine.Wait(1f);
        Assert.Equal(0f, ScreenFader.Instance.canvasGroup.alpha);
        Assert.Equal(new Vector3(0f, 0f, 36f), Game.Position);

        Game.WalkTo(39f);
        // The respawn button takes the same path as Escape, and the 1.5 s wait covers the whole
        // fade.
        Engine.Click("RespawnButton");
        Engine.Wait(1.5f);
        Assert.Equal(new Vector3(0f, 0f, 36f), Game.Position);
    }

    [Fact]
    public void RespawnPrefersTheCheckpointThenTheDefaultSpawnThenTheStartAndClearsTheBoost()
    {
        Game.PlayLevel1();
        var respawn = Game.Get<RespawnManager>("RespawnManager");
        // Moving SpawnPoint moves where a respawn lands when no checkpoint has been touched, as
        // the first assert shows.
        Engine.Find("SpawnPoint").transform.position = new Vector3(2f, 0f, 1f);
        Game.WalkTo(8f);
        // A boost and an extra air jump are set by hand so the test can check that respawning
        // resets both to zero.
        Game.Motor.currentBoostType = 2;
        Game.Motor.extraAirJumpsBoost = 1;
        respawn.RespawnPlayer();
        Engine.Wait(1.5f);
        Assert.Equal(new Vector3(2f, 0f, 1f), Game.Position);
        Assert.Equal(0, Game.Motor.currentBoostType);
        Assert.Equal(0, Game.Motor.TotalExtraAirJumps);

        // With no checkpoint touched and the default spawn cleared, respawn falls back to the
        // start, which is the origin here.
        respawn.defaultSpawnPoint = null;
        Game.WalkTo(8f);
        respawn.RespawnPlayer();
        Engine.Wait(1.5f);
        Assert.Equal(Vector3.zero, Game.Position);

        var first = Game.Get<Checkpoint>("Checkpoint");
        // A clone of the checkpoint is placed at z 39. Touching it deactivates the first one, and
        // respawn then lands at the clone's own position.
        var second = Object.Instantiate(first, new Vector3(0f, 0f, 39f), Quaternion.identity);
        Game.WalkTo(36.5f);
        Assert.True(first.IsActive);
        Game.WalkTo(38.5f);
        Assert.True(second.IsActive);
        Assert.False(first.IsActive);
        respawn.RespawnPlayer();
        Engine.Wait(1.5f);
        Assert.Equal(new Vector3(0f, 0f, 39f), Game.Position);
    }

    [Fact]
    public void TheTrapPlatformDropsAfterItsDelayAndRespawnBringsItBack()
    {
        Game.PlayLevel1();
        var platform = Engine.Find("TrapPlatform");
        Game.WalkTo(41f);
        // The platform is still there 0.1 s after the walk ends and gone 0.4 s later, which
        // brackets its drop delay.
        Engine.Wait(0.1f);
        Assert.True(platform.activeSelf);
        Engine.Wait(0.4f);
        Assert.False(platform.activeSelf);
        Engine.Wait(1f);
        // With the platform gone the player falls; one second later the height reads -3 to two
        // decimal places.
        Assert.Equal(-3f, Game.Position.y, 2);

        // The walk to z 41 passed the checkpoint, so respawn returns the player to z 36 and sets
        // the platform back in place.
        Engine.Press(KeyCode.Escape);
        Engine.Wait(1.5f);
        Assert.True(platform.activeSelf);
        Assert.Equal(new Vector3(0f, 0f, 36f), Game.Position);
        // A second visit drops the platform again, so respawn arms it anew.
        Game.WalkTo(41f);
        Engine.Wait(1.2f);
        Assert.False(platform.activeSelf);
    }

    [Fact]
    public void TheGroundTriggerDropsTheBlockWhichRespawnsThePlayerAndIsSetAgain()
    {
        Game.PlayLevel1();
        var block = Engine.Find("FallingBlock");
        // Stopping at z 48.3 is enough to set off the ground trigger, and by then the block has
        // already left its height of 6.5.
        Game.WalkTo(48.3f);
        Assert.True(block.transform.position.y < 6.5f);
        // The block has up to 3 s to cause a respawn.
        Assert.True(Game.FrameUntil(Respawned, 3f));
        Engine.Wait(1f);
        Assert.Equal(new Vector3(0f, 0f, 36f), Game.Position);
        // After the respawn the block is hidden and put back at its set position, (0, 6.5, 49).
        Assert.False(block.activeSelf);
        Assert.Equal(new Vector3(0f, 6.5f, 49f), block.transform.position);

        // Coming back shows the block and drops it again.
        Game.WalkTo(48.3f);
        Assert.True(block.activeSelf);
        Assert.True(block.transform.position.y < 6.5f);
    }

    [Fact]
    public void DialogueShowsTheLinesAndBlocksMovingMasksAndLookUntilItEnds()
    {
        Game.PlayLevel2();
        // W stays held from here through the whole dialogue.
        Engine.Hold(KeyCode.W);
        Assert.True(Game.FrameUntil(() => DialogueManager.Instance.IsDialogueActive));
        // The line is matched with its rich-text colour and bold tags exactly as the label holds
        // them.
        Assert.Contains("<color=#FFEB04><b>向导：</b></color>欢迎来到面具试炼场。前面的展台上放着四个面具。", Engine.Labels);
        Engine.Wait(0.3f);
        // During the dialogue the held W, the mouse and the mask key all do nothing: z, yaw and
        // the mask index (-1 for none) stay as they were.
        float z = Game.Position.z;
        Engine.MoveMouse(20f, 0f);
        Engine.Press(KeyCode.Alpha1);
        Engine.Wait(0.5f);
        Assert.Equal(z, Game.Position.z);
        Assert.Equal(0f, Game.Player.transform.eulerAngles.y);
        Assert.Equal(-1, Game.Masks.CurrentMaskIndex);

        // Space and the left mouse button each advance one line. The third advance ends the
        // dialogue and clears every label.
        Engine.Press(KeyCode.Space);
        Assert.Contains(Engine.Labels, l => l.Contains("旅人："));
        Engine.Press(KeyCode.Mouse0);
        Assert.Contains(Engine.Labels, l => l.Contains("按 1-4 戴上面具"));
        Engine.Press(KeyCode.Space);
        Assert.False(DialogueManager.Instance.IsDialogueActive);
        Assert.Empty(Engine.Labels);
        Engine.Wait(0.5f);
        // W is still held, so once the dialogue ends the player moves on by more than a unit in
        // half a second.
        Assert.True(Game.Position.z > z + 1f);
    }

    [Fact]
    public void EscapeSkipsTheDialogueAndEmptyDataStartsNone()
    {
        Game.PlayLevel1();
        var manager = DialogueManager.Instance;
        int ended = 0;
        manager.OnDialogueEnd += () => ended++;
        var trigger = Game.Get<DialogueTrigger>("DialogueTrigger");
        DialogueData lines = trigger.dialogueData;
        // With an empty DialogueData the trigger starts no dialogue, and look control stays
        // enabled.
        trigger.dialogueData = ScriptableObject.CreateInstance<DialogueData>();
        Game.WalkTo(4f);
        Assert.False(manager.IsDialogueActive);
        Assert.True(Game.Get<FPSLook>("Player").enabled);

        trigger.dialogueData = lines;
        // ResetTrigger lets the same trigger fire again once the player is put back at the origin.
        trigger.ResetTrigger();
        Game.Player.transform.position = Vector3.zero;
        Engine.Hold(KeyCode.W);
        Game.FrameUntil(() => manager.IsDialogueActive);
        Engine.Release(KeyCode.W);
        // Escape ends the dialogue at once, raises OnDialogueEnd exactly once and gives look
        // control back.
        Engine.Press(KeyCode.Escape);
        Assert.False(manager.IsDialogueActive);
        Assert.Equal(1, ended);
        Assert.True(Game.Get<FPSLook>("Player").enabled);
    }

    [Fact]
    public void SceneryBobsTurnsGlowsSpinsAndDrawsItsArrow()
    {
        Game.PlayLevel1();
        Transform mask = Engine.Find("Mask0").transform;
        float y = mask.position.y;
        // Mask0 on its stand moves up and down and spins, so within 0.3 s both its height and its
        // z angle have changed.
        Engine.Wait(0.3f);
        Assert.NotEqual(y, mask.position.y);
        Assert.NotEqual(0f, mask.localEulerAngles.z);

        // In MaskTests, 20 mouse units turn the player 40 degrees. If the same holds here, 45
        // units give 90 degrees, and the compass's 270 is -90 wrapped into 0–360 by eulerAngles.
        Engine.MoveMouse(45f, 0f);
        Engine.Frame();
        Assert.Equal(270f, Engine.Find("Compass").transform.localEulerAngles.y, 2);

        var ring = Game.Get<Renderer>("HaloRing");
        // A left click sets the Active trigger on the halo and shows the ring, and a right click
        // sets Active_Inversed. The ring is hidden again within half a second.
        Engine.Press(KeyCode.Mouse0);
        Assert.True(ring.enabled);
        Assert.Equal("Active", Game.Get<Animator>("Halo").TriggersSet.Last());
        Engine.Press(KeyCode.Mouse1);
        Assert.Equal("Active_Inversed", Game.Get<Animator>("Halo").TriggersSet.Last());
        Assert.True(ring.enabled);
        Engine.Wait(0.5f);
        Assert.False(ring.enabled);

        // Holding the up arrow spins the wheel about negative x at more than 5 rad/s, and its
        // material's _MotionAmount stays between 0.05 and 0.25.
        Engine.Hold(KeyCode.UpArrow);
        Engine.Wait(0.5f);
        var wheel = Game.Get<Rigidbody>("Wheel");
        Assert.True(wheel.angularVelocity.x < -5f);
        Assert.InRange(wheel.GetComponent<Renderer>().material.GetFloat(Shader.PropertyToID("_MotionAmount")), 0.05f, 0.25f);

        var lines = Engine.DrawGizmos(Engine.Find("Wind"));
        Assert.Equal(16, lines.Count);
        Assert.Equal("line (-4.00, 0.00, 60.50) -> (-3.00, 0.00, 59.50)", lines[0]);
        Assert.Equal("line (-4.00, 0.00, 60.50) -> (-4.00, 1.00, 59.50)", lines[8]);
    }
}
