// The start: plays the engine's part for Evsaria and no more. It loads the first scene (the
// scene that holds Main, so Main's prefab is instantiated as the scene would), then runs frames at
// 60 a second, for the number of seconds given as the first argument or until it is stopped.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        double seconds = args.Length > 0 ? double.Parse(args[0], CultureInfo.InvariantCulture) : double.PositiveInfinity;
        const float frameSeconds = 1f / 60f;

        UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Main"));

        Stopwatch clock = Stopwatch.StartNew();
        for (long frame = 1; clock.Elapsed.TotalSeconds < seconds; frame++)
        {
            EngineHost.RunFrame(frameSeconds);
            long wait = (long)(frame * frameSeconds * 1000) - clock.ElapsedMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep((int)wait);
            }
        }
        return 0;
    }
}
