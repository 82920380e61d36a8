namespace solver.mandi.shared.Services
{
    public interface IHtmlToPdfService
    {
        // Writes the HTML as a PDF named fileName and returns the file's path.
        Task<string> ConvertHtmlToPdfAsync(string htmlContent, string fileName);
    }
}
