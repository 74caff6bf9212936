/// <summary>
/// Holds two version strings as internal compile-time constants, with no behavior.
/// </summary>
internal class ProcessedByFody
{
   internal const string FodyVersion = "2.0.6";
   internal const string Costura = "1.6.2.0";
}
