/*
 * Checks AudioManager against two real sound files loaded from Content/Sounds, inside the shared
 * Game collection fixture. The tests cover a short sound ending while a loop goes on, StopSound
 * ending only the named sound, and Global.soundOff blocking playback. Each test stops its sounds
 * or restores soundOff, so the shared state does not leak into later tests.
 */
using CurseOfTheCrescentIsleDX.Audio;
using CurseOfTheCrescentIsleDX.Common;
using Microsoft.Xna.Framework;
using Xunit;

[Collection("Game")]
public class AudioManagerTests
{
    private readonly AudioManager audio;

    public AudioManagerTests(GameFixture game)
    {
        audio = new AudioManager(game.Game, Path.Combine("Content", "Sounds"));
        audio.LoadSound("Heart 1");
        audio.LoadSound("4 - Ruined City");
    }

    private void update()
    {
        // Passes a 16 ms step, about one frame at 60 Hz.
        audio.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)));
    }

    [Fact]
    public void ASoundThatEndsIsNoLongerActiveWhileALoopGoesOn()
    {
        audio.PlaySound("Heart 1");
        audio.PlaySound("4 - Ruined City", .3f, 0, 0, true);
        // A real wall-clock wait. Heart 1 must finish within 400 ms so that this Update sees it as
        // ended.
        Thread.Sleep(400);
        update();
        Assert.False(audio.IsSoundActive("Heart 1"));
        Assert.True(audio.IsSoundActive("4 - Ruined City"));
        audio.StopAllSounds();
        Assert.False(audio.IsSoundActive("4 - Ruined City"));
    }

    [Fact]
    public void EachPlayIsANewInstanceThatStopSoundEnds()
    {
        audio.PlaySound("4 - Ruined City", 1, 0, 0, true);
        audio.PlaySoundIfNotPlaying("4 - Ruined City");
        audio.PlaySound("Heart 1", 1, 0, 0, true);
        audio.StopSound("4 - Ruined City");
        Assert.False(audio.IsSoundActive("4 - Ruined City"));
        Assert.True(audio.IsSoundActive("Heart 1"));
        audio.StopAllSounds();
    }

    [Fact]
    public void NothingPlaysWhenTheSoundIsOff()
    {
        // soundOff is static global state, so the finally block restores it even when the
        // assertion fails.
        Global.soundOff = true;
        try
        {
            audio.PlaySound("Heart 1", 1, 0, 0, true);
            Assert.False(audio.IsSoundActive("Heart 1"));
        }
        finally
        {
            Global.soundOff = false;
        }
    }
}
