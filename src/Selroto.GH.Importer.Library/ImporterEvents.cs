/*
 * Event arguments for the importer that carry either a status change or a progress update,
 * depending on the constructor used; phase-starting statuses lead to their progress kind through
 * StatusProgressMap.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace Selroto.GH.Importer.Library
{
  using System;

  public class ImporterEvents : EventArgs
  {
    private StatusEvent actualStatus;
    private ProgressEvent actualProgress;
    private ProgressData actualProgressData;

    public enum ProgressEvent
    {
      ProgressCleaningTables,
      ProgressResettingSequences,
      ProgressSynchronizingSequences,
      ProgressCopyingTables,
      ProgressIntegrityCleanup,
      DeleteTaskCleanup,
      ProgressCanceled,
      ProgressIntegrityCheck
    }
    /// <summary>
    /// Progress of one item: a name and a current value out of a maximum.
    /// </summary>
    public struct ProgressData
    {
      public string name;
      public int maxValue;
      public int value;
      public ProgressData(string othername, int otherMaxValue, int otherValue)
      {
        name = othername;
        maxValue = otherMaxValue;
        value = otherValue;
      }
    }

    /// <summary>
    /// Maps each phase-starting status to its progress kind. Finished, canceled, Rollback,
    /// ImportCanceled, ImportFinished and Error have no entry, so the indexer throws
    /// KeyNotFoundException for them, and no status leads to ProgressCanceled.
    /// </summary>
    public static readonly Dictionary<StatusEvent, ProgressEvent> StatusProgressMap = CreateStatusProgressMap();

    private static Dictionary<StatusEvent, ProgressEvent> CreateStatusProgressMap()
    {
      return new Dictionary<StatusEvent, ProgressEvent>
        {
          {StatusEvent.CleaningTables, ProgressEvent.ProgressCleaningTables},
          {StatusEvent.ResettingSequences, ProgressEvent.ProgressResettingSequences},
          {StatusEvent.SynchronizingSequences, ProgressEvent.ProgressSynchronizingSequences},
          {StatusEvent.CopyingTables, ProgressEvent.ProgressCopyingTables},
          {StatusEvent.IntegrityCleanup, ProgressEvent.ProgressIntegrityCleanup},
          {StatusEvent.DeleteTask, ProgressEvent.DeleteTaskCleanup},
          {StatusEvent.IntegrityCheck, ProgressEvent.ProgressIntegrityCheck}
        };
    }

    public enum StatusEvent
    {
      CleaningTables,
      TablesCleaned,
      ResettingSequences,
      SequencesReset,
      SynchronizingSequences,
      SequencesSynched,
      CopyingTables,
      TablesCopied,
      Rollback,
      ImportCanceled,
      ImportFinished,
      Error,
      IntegrityCleanup,
      IntegrityCleanupFinished,
      IntegrityCleanupCanceled,
      DeleteTask,
      DeleteTaskFinished,
      DeleteTaskCanceled,
      IntegrityCheck,
      IntegrityCheckFinished,
      IntegrityCheckCanceled
    }

    /// <summary>
    /// Sets only the status; the progress fields keep their defaults, ProgressCleaningTables and an
    /// empty ProgressData.
    /// </summary>
    public ImporterEvents(StatusEvent status)
    {
      actualStatus = status;
    }

    /// <summary>
    /// Sets only progress; GetStatusEvent then returns CleaningTables, the enum's first member, so
    /// callers must know which kind of event they received.
    /// </summary>
    public ImporterEvents(ProgressEvent progressEvent, ProgressData progress)
    {
      actualProgress = progressEvent;
      actualProgressData = progress;
    }

    public StatusEvent GetStatusEvent()
    {
      return actualStatus;
    }

    public ProgressEvent GetProgressEvent()
    {
      return actualProgress;
    }

    public ProgressData GetProgressData()
    {
      return actualProgressData;
    }

  }
}
