using Common;

namespace TaxiTerminal
{
	/// <summary>
	/// Состояние передаваемое в поток обратного вызова
	/// </summary>
	internal struct WaitCallbackState
	{
		/// <summary>
		/// Параметризация Deferred
		/// </summary>
		public AbstractDeferred deferred;

		/// <summary>
		/// Аргументы для функции
		/// </summary>
		public object[] arguments;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="def">Отложенный результат</param>
		/// <param name="args">Аргументы обратного вызова</param>
		public WaitCallbackState(AbstractDeferred def, object[] args)
		{
			// Carries the deferred and its callback arguments together as one state object.
			deferred = def;
			arguments = args;
		}
	}
}
