/*
 * Keeps a bounded stack of serialized track contents for undo. Add pushes a snapshot and drops the
 * oldest once there are more than 15. Undo pops the newest.
 */
using UnityEngine;
using System.Collections.Generic;

class HistoryEntity {
    internal string contentsSerial { get; private set; }

    public HistoryEntity(string serial) {
        contentsSerial = serial;
    }
}

class HistoryManager {
    const int MAX_STEPS = 15;

    List<HistoryEntity> history;

    public HistoryManager(TrackBuilderBehaviour builder) {
        history = new List<HistoryEntity>();
    }

    public void Add(string contents) {
        history.Add(new HistoryEntity(contents));

        if (history.Count > MAX_STEPS)
            history.RemoveAt(0);
    }

    /// <summary>
    /// Returns an empty string, not null, when there is nothing left to undo.
    /// </summary>
    public string Undo() {
        if (history.Count == 0)
            return string.Empty;

        var indexToLast = history.Count - 1;
        var last = history[indexToLast];
        history.Remove(last);

        return last.contentsSerial;
    }
}
