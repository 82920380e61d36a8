namespace solver.mandi.shared.Helper
{
    public static class Globals
    {
        // The company's server address from the saved settings (App sets it at start).
        public static string BaseURI { get; set; } = "";
    }
}
