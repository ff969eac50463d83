// Stand-in of Android namespaces the app only imports (stubs/Android): one real type each so the using directives resolve.
namespace Android.Nfc { public sealed class NfcAdapter : Java.Lang.Object { NfcAdapter() { } } }
namespace Android.Transitions { public class TransitionManager : Java.Lang.Object { } }
namespace Android.Systems { public sealed class Os : Java.Lang.Object { Os() { } } }
namespace Android.SE.Omapi { public sealed class SEService : Java.Lang.Object { SEService() { } } }
namespace Android.Opengl { public class GLES20 : Java.Lang.Object { } }
namespace Android.OS.Strictmode { public abstract class Violation : Java.Lang.Throwable { } }
namespace Android.Net.Wifi { public class WifiManager : Java.Lang.Object { WifiManager() { } } }
namespace Android.Icu.Text { public class Transliterator : Java.Lang.Object { } }
namespace Android.Hardware { public abstract class SensorManager : Java.Lang.Object { } }
namespace Android.Hardware.Lights { public sealed class LightsManager : Java.Lang.Object { LightsManager() { } } }
namespace Android.Renderscripts { public sealed class ScriptGroup : Java.Lang.Object { ScriptGroup() { } } }
