/*
 * Declares one callback receiving parameters for clearing a plugin's temporary data.
 */
namespace CaoSQLExternalTriggerDispatcher
{
    /// <summary>
    /// プラグインのテンポラリデータクリア処理を受け取るインターフェース。
    /// </summary>
    public interface ICleanPluginTemp {
      void CleanPluginTemp(PluginTempCleanupParameter pluginTempCleanupParameter);
    }
}
