// Plain stand-in for the game's mod loader (namespace Celeste.Mod), written from what the add-on calls.
// Logging does nothing; the generated hooks stand in Hooks.cs.
using System.Reflection;

namespace Celeste.Mod;

public abstract class EverestModule {
    public virtual Type SettingsType => null;
    public virtual Type SessionType => null;
    public virtual Type SaveDataType => null;
    public EverestModuleSettings _Settings;
    public EverestModuleSession _Session;
    public EverestModuleSaveData _SaveData;
    public abstract void Load();
    public abstract void Unload();
}

public class EverestModuleSettings { }
public class EverestModuleSession { }
public class EverestModuleSaveData { }

/// <summary>
/// Names the map entity names a class is built for.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class CustomEntityAttribute(params string[] ids) : Attribute {
    public string[] IDs = ids;
}

public enum LogLevel { Verbose }

public static class Logger {
    public static void SetLogLevel(string tag, LogLevel level) { }
}

/// <summary>
/// The loader's part: readies modules and builds the map entities their CustomEntity classes name.
/// </summary>
public static class Everest {
    static readonly List<EverestModule> modules = [];

    /// <summary>
    /// Loads the module's Graphics beside its DLL, gives it settings, session and save data of its types,
    /// and calls Load.
    /// </summary>
    public static void Register(EverestModule module) {
        string graphics = Path.Combine(Path.GetDirectoryName(module.GetType().Assembly.Location), "Graphics");
        GFX.Game = new Atlas(Path.Combine(graphics, "Atlases", "Gameplay"));
        GFX.SpriteBank = new SpriteBank(GFX.Game, Path.Combine(graphics, "Sprites.xml"));
        module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
        module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
        module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
        modules.Add(module);
        module.Load();
    }

    public static void Unregister(EverestModule module) {
        modules.Remove(module);
        module.Unload();
    }

    public static Entity CreateEntity(EntityData data, Vector2 offset) {
        Type type = modules.SelectMany(module => module.GetType().Assembly.GetTypes())
            .FirstOrDefault(type => type.GetCustomAttribute<CustomEntityAttribute>()?.IDs.Contains(data.Name) == true)
            ?? throw new KeyNotFoundException($"No entity named {data.Name}");
        return (Entity) Activator.CreateInstance(type, data, offset);
    }
}
