[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Celeste.Mod.IxdeLia.Tests;

/// <summary>
/// Readies the module as the loader does and builds a level: a floor from y 100 and a player at (40, 100), already in.
/// </summary>
public abstract class LevelTest : IDisposable {
    protected readonly IxdeLiaModule Module = new();
    protected readonly Level Level = new();
    protected readonly Player Player = new(new Vector2(40, 100));

    protected LevelTest() {
        Everest.Register(Module);
        Level.Add(new SolidTiles(new Vector2(0, 100), 320, 20));
        Level.Add(Player);
        Level.UpdateLists();
        Input.Jump.Pressed = false;
    }

    public void Dispose() => Everest.Unregister(Module);

    /// <summary>
    /// Loads a map entity, 8 wide, at (x, y) with the given attributes.
    /// </summary>
    protected T Load<T>(string name, float x, float y, params (string Key, object Value)[] values) where T : Entity {
        EntityData data = new() { Name = name, Position = new(x, y), Width = 8 };
        foreach ((string key, object value) in values) data.Values[key] = value;
        return (T) Level.LoadEntity(data);
    }

    protected void Step(int frames = 1) {
        for (int i = 0; i < frames; i++) Level.Update();
    }
}
