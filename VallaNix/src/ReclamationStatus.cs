namespace VallaNix {
    /// <summary>
    /// Numbered from 1; Notified means waiting for synchronization.
    /// </summary>
    enum ReclamationStatus
    {
        Unfinished = 1, // Alustettu
        Notified = 2, // Oodotaan synkronointia
        Done = 3 // Valmis
    }
}
