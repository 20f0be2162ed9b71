/*
 * Empty settings type that the module exposes through SettingsType.
 */
namespace Celeste.Mod.IxdeLia;

public class IxdeLiaModuleSettings : EverestModuleSettings {
}
