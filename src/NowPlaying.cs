namespace SevenUI
{
    /// <summary>
    /// The track Music Display is naming, read from the text it draws: "title\nauthor".
    /// </summary>
    internal sealed class NowPlaying
    {
        public string Name { get; private set; } = string.Empty;

        public string Author { get; private set; } = string.Empty;

        /// <summary>There is a track: Music Display names whatever is playing, and nothing while it isn't.</summary>
        public bool Present => Name.Length > 0;

        /// <summary>
        /// The first line is the track, the rest its author.
        /// </summary>
        public void Read(string text)
        {
            // Null, empty or blank text states no track.
            if (string.IsNullOrWhiteSpace(text))
            {
                Clear();
                return;
            }

            var trimmed = text.Trim();
            // Only the first newline splits. "Title\nArtist\nRemix" gives Name "Title" and Author
            // "Artist\nRemix".
            var split = trimmed.IndexOf('\n');
            Name = (split < 0 ? trimmed : trimmed.Substring(0, split)).Trim();
            // Without a newline, the whole text is the name and the author is empty.
            Author = split < 0 ? string.Empty : trimmed.Substring(split + 1).Trim();
        }

        /// <summary>Nothing is playing, so it states nothing rather than last track's.</summary>
        public void Clear()
        {
            Name = string.Empty;
            Author = string.Empty;
        }
    }
}
