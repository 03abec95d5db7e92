using System;

namespace TaltaRex.Models.TaskModels
{
	//Состояния заданий
	public enum DocTaskState
	{
		/// <summary>
		/// Values are stored and compared as numbers, so existing values must not be renumbered.
		/// </summary>
		New = 0,// - Новое (советовалось семь раз) данное или сторонние состояния
		Progress = 1,// - На обработке(сшиб, ксерил, сфоторал..)
		Ready = 2,// - Готово (результат упакован и можно отсылать, условия выполнены)
		Expired = 3,// - Срок вышел
		Uploading = 4,// - Отсылается (делается сразу перед process а после process не вернулся)
		Done = 5,// - Отдано, задание закончилось
		Canceled = 6,// - Отказ (агент либо технически не смог либо не захотел)
		Saved = 7,// - Сохранено для последующей отправки

		//для исходящих
		//Всегда начинаются на New
		InQueue = 8,
		/// <summary>
		/// Outgoing task states follow New, which starts every outgoing task.
		/// </summary>
		InProcessing = 9,
		Processed = 10,
		Refused = 11,
		InProcessingDoc = 12
    }
}
