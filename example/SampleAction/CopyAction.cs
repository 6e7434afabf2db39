/*
 * Sample trigger action on TriggerActionBase. On Start it reads the Value of the item named by the
 * trigger's Source setting and writes it to the Target item, counting its runs both in the
 * temporary data and in the Bag. The write goes through ActWithBackup together with a CopyBackup
 * of the target and value. Retry later reads a CopyBackup from the first file it is given and
 * writes that value again. The other overrides only log.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CaoSQLExternalTriggerDispatcher;

namespace SampleAction
{
    /// <summary>
    /// The value a failed write leaves behind for Retry.
    /// </summary>
    public class CopyBackup
    {
        public string Controller { get; set; }
        public string Item { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Sample trigger action: copies the trigger's Source item to its Target item
    /// ("Controller\Item", or just "Item" for the trigger's controller).
    /// </summary>
    public class CopyAction : TriggerActionBase
    {
        protected override string ProjectDataKey
        {
            get { return "SampleAction"; }
        }

        protected override TemporaryDataTypeEnum TemporaryDataType
        {
            get { return TemporaryDataTypeEnum.TEXT; }
        }

        protected override void PreAction()
        {
            InfoLog("PreAction");
        }

        protected override void Start()
        {
            int runs;
            // TemporaryData is read as a string. Anything that is not a string holding an int,
            // null included, counts as 0, so "4" becomes "5" and null becomes "1".
            TemporaryData = ((int.TryParse(TemporaryData as string, out runs) ? runs : 0) + 1).ToString();
            // Keeps the same counter in the Bag by the same rule. An entry that does not parse
            // starts again at "1".
            Bag["Runs"] = ((int.TryParse(Bag["Runs"], out runs) ? runs : 0) + 1).ToString();

            var source = SplitControllerItem(TriggerConfig["Source"]);
            var target = SplitControllerItem(TriggerConfig["Target"]);
            var read = GetORiNData(new GetValueRequest(source.Item1, source.Item2, "Value"));
            // A failed read throws before ActWithBackup is reached, so no backup is made for this
            // run. The HRESULT is printed as eight hex digits.
            if (!read.Result)
            {
                throw new InvalidOperationException(string.Format("Reading {0} failed (0x{1:X8}).", read.Request, read.HResult));
            }
            // The backup holds the target and the value just read, so repeating the write does not
            // need to read Source again.
            var backup = new CopyBackup { Controller = target.Item1, Item = target.Item2, Value = read.Value };
            // Write throws when PutORiNData reports failure, so a failed write surfaces as an
            // exception inside ActWithBackup.
            ActWithBackup(() => Write(backup), "value.xml", backup);
            InfoLog("Start: copied {0} to {1}\\{2} (runs: {3} in temporary data, {4} in the bag)", read.Value, target.Item1, target.Item2, TemporaryData, Bag["Runs"]);
        }

        protected override void Stop()
        {
            InfoLog("Stop");
        }

        /// <summary>
        /// Only the first file is read, deserialized as a CopyBackup. Unlike Write, a failed write
        /// here is returned as false instead of thrown.
        /// </summary>
        protected override bool Retry(FileInfo[] fileInfoList)
        {
            using (var stream = fileInfoList[0].OpenRead())
            {
                var backup = (CopyBackup)new XmlSerializer(typeof(CopyBackup)).Deserialize(stream);
                var result = PutORiNData(new PutValueRequest(backup.Controller, backup.Item, "Value", backup.Value));
                InfoLog("Retry: writing {0} to {1}\\{2} {3}", backup.Value, backup.Controller, backup.Item, result.Result ? "succeeded" : "failed");
                return result.Result;
            }
        }

        protected override void ResetAction(string triggerId)
        {
            InfoLog("ResetAction {0}", triggerId);
        }

        protected override void LastAction()
        {
            InfoLog("LastAction");
        }

        private void Write(CopyBackup backup)
        {
            var result = PutORiNData(new PutValueRequest(backup.Controller, backup.Item, "Value", backup.Value));
            if (!result.Result)
            {
                throw new InvalidOperationException(string.Format("Writing {0} failed (0x{1:X8}).", result.Request, result.HResult));
            }
        }
    }
}
