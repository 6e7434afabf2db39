/*
 * Keeps on-disk backups so a trigger action can be retried after a restart. Each backup is a
 * directory BackupBaseDir/pluginConfigName/retryKey, where retryKey is a tick count. It holds a
 * PLUGIN file with the plugin file name and instance name, an optional data file, and a LOCK
 * marker while the backup is in use. ActWithBackup creates a locked backup and runs the action,
 * then deletes the backup on success or unlocks it on failure, so GetRetryBackupKeys can list it
 * and Get can reload it. UnlockAll removes every LOCK file on a background task, and directory
 * work is serialized through the static m_lockObj.
 */
using CommonHelpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace CaoSQLExternalTriggerDispatcher {
  /// <summary>
  /// トリガー実行リトライ処理時に再起動しても
  /// 再度アクションを実行するためのユーティリティ
  /// </summary>
  internal static class RetryBackupFileUtils {

    /// <summary>
    /// リトライ用バックアップディレクトリ名を作る。
    /// </summary>
    /// <param name="pluginFileName">プラグイン名</param>
    /// <param name="pluginName">プラグインインスタンス名</param>
    /// <param name="maxHistory">保存する最大履歴数</param>
    /// <param name="backupData">所持しておくオブジェクト、もしくは null 。</param>
    /// <param name="createWithLock">ロックしたままディレクトリを作るかどうか</param>
    private static string Create(string pluginFileName, string pluginName, string pluginConfigName, int maxHistory, NameObjectPairModel backupData, bool createWithLock)
    {
      // Returns null without touching disk when backupData or pluginConfigName is null. Otherwise
      // it prunes old unlocked backups, creates a new tick-named directory, writes PLUGIN and the
      // data file, and leaves LOCK in place when createWithLock is true. BackupBaseDir must be
      // non-null, since Path.Combine throws ArgumentNullException on a null part.
      Utility.DebugLog("RetryUtil Create");
      string retryKey = null;

      // The lock is held through pruning, naming and writing so two calls in this process cannot
      // pick the same key or prune a directory mid-write; Lock, Unlock and Delete take it again,
      // which C# locks allow on the same thread.
      lock (m_lockObj) {
        // バックアップデータまたは設定名が null の場合は、バックアップをとらない
        if (backupData == null || pluginConfigName == null) return null;

        // 他のサンプル機種のバックアップファイルを上書かないように、
        // config 毎にディレクトリを分けておく。

        // ディレクトリの存在確認
        string configDir = Path.Combine(BackupBaseDir, pluginConfigName);

        // config用フォルダがない場合は、フォルダを作成する。。
        if (!Directory.Exists(configDir)) {
          Directory.CreateDirectory(configDir);
        }

        // 古いフォルダを削除
        DirectoryInfo configDirInfo = new DirectoryInfo(configDir);
        var dirs = configDirInfo.GetDirectories();
        // Newest first, so the tail of the array holds the oldest backups, which the loop below
        // prunes.
        Array.Sort(dirs, (a1, a2) => a2.CreationTime.CompareTo(a1.CreationTime));

        if (maxHistory > 0) {
          // Walks from the oldest index down to maxHistory-1, leaving at most maxHistory-1
          // existing directories so the new one brings the total to maxHistory; e.g. 5 dirs with
          // maxHistory 3 gives i = 5, 4, 3 and deletes indexes 4, 3, 2, keeping two. Locked
          // directories are skipped, so the count can exceed the limit, and maxHistory of 0 or
          // less disables pruning.
          for (int i = dirs.Length; i >= maxHistory; i--) {
            int index = i - 1;
            if (index >= 0) {
              string oldKey = dirs[index].Name;

              // ロックされていない場合に削除
              if (!IsLocked(pluginConfigName, oldKey)) {
                Delete(pluginConfigName, oldKey);
              }
            }
          }
        }

        // バックアップ用のフォルダを作成
        string backupKey = DateTime.Now.Ticks.ToString();
        string newBackupDir = Path.Combine(configDir, backupKey);

        // Two calls within the same tick would produce the same name, so the key is regenerated
        // until no directory of that name exists.
        while (Directory.Exists(newBackupDir)) {
          // 同名のフォルダが存在していた場合はフォルダ名を変更してリトライ
          backupKey = DateTime.Now.Ticks.ToString();
          newBackupDir = Path.Combine(configDir, backupKey);
        }
        // リトライキーをリターン文字列に
        retryKey = backupKey;

        // ディレクトリを作成
        Directory.CreateDirectory(newBackupDir);
        Utility.DebugLog("RetryUtil Create:" + newBackupDir);

        // プラグイン情報ファイルを生成する。
        var pluginFile = Path.Combine(newBackupDir, PLUGIN_INFO_FILE_NAME);
        File.WriteAllLines(pluginFile, new string[] { pluginFileName, pluginName });

        // ロックする
        Lock(pluginConfigName, retryKey);

        // バックアップの復元する情報を作る
        if (!string.IsNullOrEmpty(backupData.Name) && backupData.Obj != null) {
          // Reached only with a non-empty Name and a non-null Obj; Name becomes the data file's
          // name inside the backup directory.
          var filePath = Path.Combine(newBackupDir, backupData.Name);
          // Byte arrays are written raw, strings as text through a StreamWriter with its default
          // encoding, and any other object through Utility.SaveXML.
          if (backupData.Obj is byte[]) {
            var bytes = (byte[])backupData.Obj;
            using (var fs = File.Open(filePath, FileMode.Create)) {
              fs.Write(bytes, 0, bytes.Length);
              // Flush(true) pushes the bytes through operating-system buffers to disk, so the
              // backup survives a crash right after this call.
              fs.Flush(true);
            }
          } else if (backupData.Obj is string) {
            var text = backupData.Obj.ToString();
            using (var fs = File.Open(filePath, FileMode.Create)) {
              using (var sw = new StreamWriter(fs)) {
                sw.Write(text);
                // ファイルにこのときすぐ保存する
                sw.Flush();
                // The writer is flushed first so the text reaches the FileStream before
                // Flush(true) writes it to disk.
                fs.Flush(true);
              }
            }
          } else {
            Utility.SaveXML(filePath, backupData.Obj);
          }
        }

        // 完了したらロック解除する
        if (!createWithLock) {
          // ActWithBackup passes true, so its backup stays locked while the action runs and is not
          // listed as retryable.
          Unlock(pluginConfigName, retryKey);
        }
      }
      // Null when no backup was made; ActWithBackup checks for that before calling Delete or
      // Unlock.
      return retryKey;
    }

    /// <summary>
    /// リトライ用の情報を得る
    /// </summary>
    /// <returns>プラグイン名、プラグインインスタンス名、ファイル情報配列を含む Tuple。取得できない場合 null 。</returns>
    public static Tuple<string, string, FileInfo[]> Get(string pluginConfigName, string retryKey) {
      // Returns null if the directory is gone, or if PLUGIN is missing or has fewer than two
      // lines; the file array excludes PLUGIN and LOCK, leaving only the data file.
      lock (m_lockObj) {
        // バックアップディレクトリを取得
        DirectoryInfo dirInfo = GetBackupDirInfo(pluginConfigName, retryKey);
        if (dirInfo == null || !dirInfo.Exists) return null;

        // 保存されていたファイル情報を一覧する。
        FileInfo[] fileInfos = dirInfo.GetFiles().
            Where(x => !x.Name.In(new string[] { PLUGIN_INFO_FILE_NAME, LOCK_FILE_NAME })).
            ToArray();

        // プラグイン情報を得る
        var pluginInfo = GetPluginInfo(dirInfo);
        if (pluginInfo == null) return null;

        return new Tuple<string, string, FileInfo[]>(pluginInfo.Item1, pluginInfo.Item2, fileInfos);
      }
    }

    /// <summary>
    /// リトライ情報を削除する
    /// </summary>
    public static void Delete(string pluginConfigName, string retryKey) {
      lock (m_lockObj) {
        // The recursive delete removes PLUGIN, LOCK and the data file together, and it throws if
        // the directory does not exist.
        Directory.Delete(Path.Combine(BackupBaseDir, pluginConfigName, retryKey), true);
        Utility.DebugLog("delete {0}.", retryKey);
      }
    }

    /// <summary>
    /// バックアップのロック
    /// </summary>
    public static void Lock(string pluginConfigName, string retryKey) {
      lock (m_lockObj) {
        var backupKeyDir = Path.Combine(BackupBaseDir, pluginConfigName, retryKey);
        // Locked state is nothing more than the existence of this LOCK file, which IsLocked
        // checks.
        CommonUtils.Touch(Path.Combine(backupKeyDir, LOCK_FILE_NAME));
        Utility.DebugLog("lock {0}.", retryKey);
      }
    }

    /// <summary>
    /// バックアップのアンロック
    /// </summary>
    public static void Unlock(string pluginConfigName, string retryKey) {
      lock (m_lockObj) {
        var backupKeyDir = Path.Combine(BackupBaseDir, pluginConfigName, retryKey);
        // Removing LOCK makes the backup show up again in GetRetryBackupKeys with onlyUnlocked
        // true; File.Delete does nothing if the file is already missing.
        File.Delete(Path.Combine(backupKeyDir, LOCK_FILE_NAME));
        Utility.DebugLog("unlock {0}.", retryKey);
      }
    }

    /// <summary>
    /// リトライ用バックアップがロックされているかどうか。
    /// </summary>
    /// <param name="pluginConfigName">プラグイン名</param>
    /// <param name="retryKey">バックアップキー</param>
    private static bool IsLocked(string pluginConfigName, string retryKey) {
      // Does not take m_lockObj itself because its callers already hold it; GetFiles throws if the
      // backup directory is missing.
      return FileExists(pluginConfigName, retryKey, LOCK_FILE_NAME);
    }

    /// <summary>
    /// リトライ可能なバックアップのキーを一覧する
    /// </summary>
    /// <param name="onlyUnlocked">ロックされていないものだけリストアップする場合は true を渡す</param>
    public static string[] GetRetryBackupKeys(string pluginConfigName, bool onlyUnlocked) {
      lock (m_lockObj) {
        string pluginBackupDir = Path.Combine(BackupBaseDir, pluginConfigName);
        // プラグイン毎のバックアップディレクトリが null またはディレクトリが存在しない場合は null を返す
        if (pluginBackupDir != null && Directory.Exists(pluginBackupDir)) {
          DirectoryInfo dirInfo = new DirectoryInfo(pluginBackupDir);
          // リトライ可能なバックアップのキーを列挙する
          Utility.DebugLog("List backup keys...");

          // Keys are the directory names; with onlyUnlocked false, locked keys are kept too.
          var keys = dirInfo.GetDirectories().Select(x => x.Name).ToArray();
          var keyArray = keys.Where(x => !onlyUnlocked || !IsLocked(pluginConfigName, x)).ToArray();

          // Tick strings with the same digit count sort in creation order, oldest first.
          Array.Sort(keyArray, (a1, a2) => a1.CompareTo(a2));
          Utility.DebugLog("End...");

          return keyArray;
        }

        // Null rather than an empty array when the config directory does not exist, so callers
        // have to handle both.
        return null;
      }
    }

    /// <summary>
    /// リトライ可能なバックアップのキーを一覧し、ロックしていないキーを全てロックする。
    /// </summary>
    public static string[] GetRetryBackupKeysWithLock(string pluginConfigName) {
      // Listing and locking happen under one hold of m_lockObj, so no other method here can lock
      // or delete a key between the two steps; the returned keys are exactly the ones this call
      // locked, or null when the config directory is missing.
      lock (m_lockObj) {
        string pluginBackupDir = Path.Combine(BackupBaseDir, pluginConfigName);
        // ロックされていないキーを取得
        var keyArray = GetRetryBackupKeys(pluginConfigName, true);

        if (!keyArray.IsListNullOrEmpty()) {
          // リストで取得できたらロックを掛けていく
          foreach (var key in keyArray) {
            Lock(pluginBackupDir, key);
          }
        }

        return keyArray;
      }
    }

    /// <summary>
    /// バックアップを作りながらアクションを実行。
    /// </summary>
    public static void ActWithBackup(string pluginFileName, string pluginName, string pluginConfigName, int maxHistory, NameObjectPairModel backupData, Action act) {
      // The backup is created locked, so listings of unlocked keys skip it while act runs.
      string retryKey = Create(pluginFileName, pluginName, pluginConfigName, maxHistory, backupData, true);

      // On success the backup is no longer needed and is removed entirely.
      try {
        // 実行
        act();

        // バックアップ情報を削除
        if (!retryKey.IsNullOrWhiteSpace()) Delete(pluginConfigName, retryKey);
      }
      catch {
        // Wrap Call Back で最後に未処理例外が機能しないため、ここでアンロックを行う。
        if (!retryKey.IsNullOrWhiteSpace()) Unlock(pluginConfigName, retryKey);
        // On failure the backup stays on disk, unlocked, for a later retry, and the original
        // exception is rethrown with its stack trace.
        throw;
      }
    }

    /// <summary>
    /// バックアップ一括アンロックの process の停止処理を行う。
    /// </summary>
    public static void CancelUnlockAll() {
      try {
        // Any exception from Cancel is swallowed so stopping never throws; UnlockAll replaces the
        // source after a cancel.
        m_unlockAllCancelSource.Cancel();
      } catch {}
    }


    /// <summary>
    /// バックアップ一括アンロックの process を開始する
    /// </summary>
    public static void UnlockAll() {
      // 強制アンロックのための処理
      Utility.DebugLog("unlockall start");

      // ロック中にロックファイルの列挙だけ行い、
      // ロックファイルの削除はタスクで行う。
      List<string> fileList = null;
      lock (m_lockObj) {
        try {
          // Without a plugin temp directory there is nothing to unlock, and this return exits
          // UnlockAll entirely.
          if (null == BackupBaseDir) return;
          if (!Directory.Exists(BackupBaseDir)) Directory.CreateDirectory(BackupBaseDir);
          // Only the file list is built under m_lockObj, and the recursive search finds LOCK in
          // every config and key directory. An IO error is logged and leaves fileList null, which
          // skips the deletion below.
          fileList = Directory.EnumerateFiles(BackupBaseDir, LOCK_FILE_NAME, SearchOption.AllDirectories).AsParallel().ToList();
        } catch (Exception e) {
          Utility.ErrorLog(e);
        }
      }

      if (null != fileList) Utility.DebugLog("filecount:" + fileList.Count());

      if (!fileList.IsListNullOrEmpty()) {
        // ロックを解除する
        // A stop cancels the source for good, so a later start needs a new one.
        if (m_unlockAllCancelSource.IsCancellationRequested) m_unlockAllCancelSource = new CancellationTokenSource();
        var token = m_unlockAllCancelSource.Token;
        // Deletion runs on a long-running task without holding m_lockObj. The token is checked
        // before each file, so CancelUnlockAll stops the task between deletions and ends it as
        // canceled; a failed delete is logged and the loop continues.
        m_unlockAllTask =
          Task.Factory.
          StartNew(() => {
            fileList.ForEach(file => {
              token.ThrowIfCancellationRequested();

              try {
                Utility.DebugLog("unlock: " + file);
                File.Delete(file);
              } catch (Exception e) {
                // 削除に失敗した場合はログに残す
                Utility.ErrorLog(e);
              }
            });
          }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
      }
    }

    /// <summary>
    /// リトライバックアップ情報を格納しているルートディレクトリ
    /// </summary>
    private static string BackupBaseDir {
      get {
        // A blank PluginTempDir yields null; UnlockAll checks for it, while the other methods need
        // it non-null because Path.Combine throws on null.
        if (!GlobalData.PluginTempDir.IsNullOrWhiteSpace()) {
          return Path.Combine(GlobalData.PluginTempDir, TriggerConstants.RETRY_DIR);
        }
        else
          return null;
      }
    }

    /// <summary>
    /// ロックファイル名
    /// </summary>
    static readonly string LOCK_FILE_NAME = "LOCK";

    /// <summary>
    /// プラグイン情報を保持しているファイル名
    /// </summary>
    static readonly string PLUGIN_INFO_FILE_NAME = "PLUGIN";

    /// <summary>
    /// 排他処理用オブジェクト
    /// </summary>
    public static object m_lockObj = new object();
    /// <summary>
    /// ロック解除処理のキャンセル用
    /// </summary>
    static CancellationTokenSource m_unlockAllCancelSource = new CancellationTokenSource();
    /// <summary>
    /// ロック解除処理のタスク
    /// </summary>
    static Task m_unlockAllTask;

    /// <summary>
    /// バックアップ情報取得
    /// </summary>
    private static DirectoryInfo GetBackupDirInfo(string pluginConfigName, string retryKey) {
      string backupDir = Path.Combine(BackupBaseDir, pluginConfigName, retryKey);
      // Never null, even for a path that does not exist; callers detect absence through Exists or
      // through GetFiles throwing.
      return new DirectoryInfo(backupDir);
    }

    /// <summary>
    /// 指定したディレクトリ配下にファイルがあるかどうか
    /// </summary>
    private static bool FileExists(string pluginConfigName, string retryKey, string fileName) {
      DirectoryInfo dirInfo = GetBackupDirInfo(pluginConfigName, retryKey);

      if (dirInfo == null) return false;
      FileInfo[] files = dirInfo.GetFiles();
      // ファイルがなかったら false
      if (files == null) return false;

      // Exact, case-sensitive name match.
      return files.FirstOrDefault(x => x.Name == fileName) != null;
    }

    /// <summary>
    /// プラグイン情報を取得
    /// </summary>
    /// <returns>プラグインファイル名、プラグイン名のタプル</returns>
    private static Tuple<string, string> GetPluginInfo(DirectoryInfo dir) {
      Tuple<string, string> r = null;
      var pluginFile = Path.Combine(dir.FullName, PLUGIN_INFO_FILE_NAME);
      if (File.Exists(pluginFile)) {
        var all = File.ReadAllLines(pluginFile);
        // Fewer than two lines yields null; any lines after the second are ignored.
        if (all.Length > 1) r = new Tuple<string, string>(all[0], all[1]);
      }

      return r;
    }
  }
}
