// Each test builds the example's scene afresh. The engine's state is static and shared, so the
// tests run one at a time.
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest
{
    protected readonly Level level;

    protected SceneTest()
    {
        PlayerPrefs.DeleteAll();
        level = LevelScene.Build();
        Run(1f / 60);
    }

    /// <summary>Runs the engine's frames at 60 a second.</summary>
    protected static void Run(float seconds)
    {
        for (var frame = Mathf.RoundToInt(seconds * 60); frame > 0; frame--) Engine.Frame(1f / 60);
    }
}
