/*
 * Empty session type that the module exposes through SessionType.
 */
namespace Celeste.Mod.IxdeLia;

public class IxdeLiaModuleSession : EverestModuleSession {
}
