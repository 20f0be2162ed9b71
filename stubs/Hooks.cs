// Plain stand-in for the generated hook library (namespace On.Celeste): handlers added with += run around
// the player's own method, which each gets as orig; the last added runs outermost. -= takes one off.
namespace On.Celeste;

public static class Player {
    public delegate void orig_Update(global::Celeste.Player self);
    public delegate void hook_Update(orig_Update orig, global::Celeste.Player self);
    public delegate void orig_Added(global::Celeste.Player self, Scene scene);
    public delegate void hook_Added(orig_Added orig, global::Celeste.Player self, Scene scene);
    public static event hook_Update Update;
    public static event hook_Added Added;

    internal static void CallUpdate(global::Celeste.Player self, orig_Update orig) {
        foreach (hook_Update hook in Update?.GetInvocationList() ?? []) {
            orig_Update inner = orig;
            orig = player => hook(inner, player);
        }
        orig(self);
    }

    internal static void CallAdded(global::Celeste.Player self, Scene scene, orig_Added orig) {
        foreach (hook_Added hook in Added?.GetInvocationList() ?? []) {
            orig_Added inner = orig;
            orig = (player, added) => hook(inner, player, added);
        }
        orig(self, scene);
    }
}
