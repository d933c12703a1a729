namespace DravaTra.Sync;

/// <summary>The command journal is held by a writer (the database is busy or locked); the read may be tried again later.</summary>
public sealed class JournalWriteException(string message, Exception inner) : IOException(message, inner);
