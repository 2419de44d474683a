/*
 * Checks that held keys move or turn only player 1's paddle, and that the server and both clients
 * agree on where it ends up.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

public class PaddleTests
{
    /// <summary>
    /// A rotation by angle a about z alone is the quaternion (0, 0, sin(a/2), cos(a/2)), so twice
    /// atan2(z, w) gives a in radians. For example, z = w = 0.7071 gives pi/2.
    /// </summary>
    private static float Turn(Unity.Transforms.LocalTransform t) => 2 * MathF.Atan2(t.Rotation.value.z, t.Rotation.value.w);

    [Fact]
    public void KeysOfOnePlayerMoveAndTurnOnlyThatPlayersPaddleOnBothScreens()
    {
        var (server, host, joiner) = Play.Match();
        // One Input serves this whole process: only the host's client reads it here.
        joiner.GetExistingSystemState(Type.GetType("NetcodePlayerInputSystem, Assembly-CSharp")).Enabled = false;

        Input.SetKey(KeyCode.W, true);
        Play.Frames(30);
        Input.SetKey(KeyCode.W, false);
        Play.Frames(5);
        float up = Play.Paddle(server, 1).Position.y;
        Assert.True(up > 1f, $"paddle 1 at {up}");
        Assert.Equal(0f, Play.Paddle(server, 2).Position.y);
        Assert.Equal(up, Play.Paddle(host, 1).Position.y);
        Assert.Equal(up, Play.Paddle(joiner, 1).Position.y);
        // Ten more frames without keys leave the paddle where it stopped.
        Play.Frames(10);
        Assert.Equal(up, Play.Paddle(server, 1).Position.y);

        Input.SetKey(KeyCode.S, true);
        Play.Frames(15);
        Input.SetKey(KeyCode.S, false);
        Play.Frames(5);
        Assert.True(Play.Paddle(server, 1).Position.y < up);

        Input.SetKey(KeyCode.D, true);
        Play.Frames(20);
        Input.SetKey(KeyCode.D, false);
        Play.Frames(5);
        float turned = Turn(Play.Paddle(server, 1));
        Assert.True(turned > 0.2f, $"turned {turned}");
        Assert.Equal(turned, Turn(Play.Paddle(joiner, 1)), 4);
        // A is held twice as long as D was, so the paddle turns past zero to a negative angle.
        Input.SetKey(KeyCode.A, true);
        Play.Frames(40);
        Input.SetKey(KeyCode.A, false);
        Play.Frames(5);
        Assert.True(Turn(Play.Paddle(server, 1)) < 0);
        Assert.Equal(0f, Turn(Play.Paddle(server, 2)));
    }
}
