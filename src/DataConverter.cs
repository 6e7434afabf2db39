/*
 * Turns plugin configuration into a TreeCollection of strings. Each PluginConfigInfo with a
 * non-empty Value becomes a leaf keyed by its Key. Each one with a null or empty Value becomes a
 * branch keyed by its Key, filled recursively from that entry's own DataMap. Keys of the outer
 * dictionaries are not copied into the tree, only the Key of each info entry. The two overloads
 * differ only in whether they start from a PluginConfigData or from its DataMap dictionary.
 */
using System;
using System.Collections.Generic;
using CommonHelpers;


namespace CaoSQLExternalTriggerDispatcher
{
    static class DataConverter
    {
        /// <summary>
        /// PluginConfigData オブジェクトの中身を文字列のみ返すようにを変換する
        /// </summary>
        /// <param name="pluginConfigData"></param>
        /// <returns></returns>
        public static TreeCollection<string> Convert(PluginConfigData pluginConfigData)
        {
            var treeCollection = new TreeCollection<string>();

            // Declared as null first so the lambda can call itself through this variable.
            Action<PluginConfigInfo, TreeCollection<string>> func = null;

            func = (subMap, node) =>
            {
                foreach (var subMapItem in subMap.DataMap)
                {
                    foreach (var subMapInfo in subMapItem.Value)
                    {
                        // Example: Key "A" with an empty Value and one child with Key "B" and
                        // Value "1" gives branch A holding leaf B = 1. An empty-valued entry with
                        // no children still becomes an empty branch.
                        if (!string.IsNullOrEmpty(subMapInfo.Value))
                        {
                            node.Add(subMapInfo.Key, subMapInfo.Value);
                        }
                        else
                        {
                            TreeCollection<string> subNode = node.Add(subMapInfo.Key);

                            func(subMapInfo, subNode);
                        }
                    }
                }
            };


            foreach (var item in pluginConfigData.DataMap)
            {
                foreach (var info in item.Value)
                {
                    // Applies the same leaf-or-branch rule as the lambda, at the top level.
                    if (!string.IsNullOrEmpty(info.Value))
                    {
                        treeCollection.Add(info.Key, info.Value);
                    }
                    else
                    {
                        TreeCollection<string> node = treeCollection.Add(info.Key);

                        func(info, node);
                    }
                }
            }

            return treeCollection;
        }

        /// <summary>
        /// PluginConfigData オブジェクトの中身を文字列のみ返すようにを変換する
        /// </summary>
        /// <param name="pluginConfigData"></param>
        /// <returns></returns>
        public static TreeCollection<string> Convert(Dictionary<string, List<PluginConfigInfo>> pluginConfigData)
        {
            // Same walk as the other overload, but it starts from the dictionary directly.
            var treeCollection = new TreeCollection<string>();

            Action<PluginConfigInfo, TreeCollection<string>> func = null;

            func = (subMap, node) =>
            {
                foreach (var subMapItem in subMap.DataMap)
                {
                    foreach (var subMapInfo in subMapItem.Value)
                    {
                        if (!string.IsNullOrEmpty(subMapInfo.Value))
                        {
                            node.Add(subMapInfo.Key, subMapInfo.Value);
                        }
                        else
                        {
                            TreeCollection<string> subNode = node.Add(subMapInfo.Key);

                            func(subMapInfo, subNode);
                        }
                    }
                }
            };

            foreach (var item in pluginConfigData)
            {
                foreach (var info in item.Value)
                {
                    if (!string.IsNullOrEmpty(info.Value))
                    {
                        treeCollection.Add(info.Key, info.Value);
                    }
                    else
                    {
                        TreeCollection<string> node = treeCollection.Add(info.Key);

                        func(info, node);
                    }
                }
            }
            return treeCollection;
        }
    }
}
