/*
 * Registered at Normal priority to run at start-up and again on each login, clearing
 * DictIdToNameConverter's cached dictionary tables so nothing from an earlier login carries over.
 */
using Dorsavo.Converter;
using Dorsavo.Executer;

[assembly: PreExecute(typeof(DictResetExecutor), ExecutePriority.Normal, true)]

namespace Dorsavo.Executer
{
    internal sealed class DictResetExecutor : IPreExecute
    {
        public DictResetExecutor() { }

        public void Execute()
        {
            DictIdToNameConverter.DictTables.Clear();
        }

        public void Dispose() { }
    }
}
