namespace SolteBex.Services;

public static class XlsxService
{
}
