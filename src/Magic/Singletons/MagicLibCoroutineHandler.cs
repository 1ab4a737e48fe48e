/// <summary>
/// Runs coroutines for code that is not a component itself; made on first use of its singleton.
/// </summary>
public class MagicLibCoroutineHandler : SingletonMagic<MagicLibCoroutineHandler>
{
}
