/*
 * Checks that a registered module exposes itself and its settings, session and save data, and that
 * adding a player resets a pending launch refill to none only while the module is registered.
 */
using static Celeste.Mod.IxdeLia.IxdeLiaModule;

namespace Celeste.Mod.IxdeLia.Tests;

public class ModuleTests : LevelTest {
    [Fact]
    public void LoadedModuleClearsPendingLaunchOnPlayerAddUntilUnloaded() {
        Assert.Same(Module, Instance);
        Assert.IsType<IxdeLiaModuleSettings>(Settings);
        Assert.IsType<IxdeLiaModuleSession>(Session);
        Assert.IsType<IxdeLiaModuleSaveData>(SaveData);

        CurrentLaunchRefill = CurrentLaunchRefillTypes.both;
        Level.Add(new Player(new Vector2(80, 100)));
        Step();
        Assert.Equal(CurrentLaunchRefillTypes.none, CurrentLaunchRefill);

        // With the module unregistered, the same player add leaves the refill at both.
        Everest.Unregister(Module);
        CurrentLaunchRefill = CurrentLaunchRefillTypes.both;
        Level.Add(new Player(new Vector2(80, 100)));
        Step();
        Assert.Equal(CurrentLaunchRefillTypes.both, CurrentLaunchRefill);
    }
}
