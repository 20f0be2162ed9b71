/*
 * Empty save-data type that the module exposes through SaveDataType.
 */
namespace Celeste.Mod.IxdeLia;

public class IxdeLiaModuleSaveData : EverestModuleSaveData {
}
