/*
 * Immutable records where each group holds a title, a note and a read-only list of sites.
 */
using System.Collections.Generic;

namespace SolteBex.Services;

public sealed record AiSite(string Title, string Url, string Note);

public sealed record AiGroup(string Title, string Note, IReadOnlyList<AiSite> Sites);
