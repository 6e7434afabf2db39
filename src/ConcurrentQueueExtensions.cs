using System.Collections.Concurrent;

namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// ConcurrentQueueクラスに対する拡張メソッドを格納するモジュールです。
    /// </summary>
    static class ConcurrentQueueExtensions
    {
        /// <summary>
        /// キューを空にします。
        /// </summary>
        /// <remarks>
        /// ConcurrentQueueにはClearメソッドが無いため、拡張メソッドとして実装した。
        /// </remarks>
        /// <typeparam name="T"></typeparam>
        /// <param name="queue"></param>
        public static void Clear<T>(this ConcurrentQueue<T> queue)
        {
            // Items enqueued by other threads while this runs may also be removed, or may survive;
            // the queue is not cleared atomically.
            T item;
            while (queue.TryDequeue(out item)) ;
        }
    }
}
