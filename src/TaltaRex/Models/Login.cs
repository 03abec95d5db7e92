using TaltaRex.Models.TaskModels;
using Newtonsoft.Json;
using LorbeRo.Models;
using System;
using System.Collections.Generic;

namespace TaltaRex.Models
{
    /// <summary>
    /// Запрос авторизации и ответ от сервера
    /// </summary>
    public class Login
    {
        #region Запрос авторизации

        /// <summary>
        /// Запрос на авторизации
        /// </summary>
        public class SendInfo
        {
            /// <summary>
            /// Логин учетной записи
            /// (LOGIN)
            /// </summary>
            public string User { get; set; }

            /// <summary>
            /// Пароль учетной записи
            /// (PASS) 
            /// </summary>
            public string Pass { get; set; }

            /// <summary>
            /// Учетная запись от Одноклассников/Вконтакте
            /// (USER) ФИО
            /// </summary>
            public string WinUser { get; set; }

            /// <summary>
            /// IP адрес устройства
            /// (DEVICE_IPADDR)
            /// </summary>
            public string IpAddr { get; set; }

            /// <summary>
            /// Тип устройства
            /// (OS_TYPE) ios | android | windows phone
            /// </summary>
            public string OsType { get; set; }

            /// <summary>
            /// Тип программы
            /// (obj == Object.Device && act == "log_in") [DEVICE_TYPE]
            /// (obj == Object.WEBSRV && act == "log_in") [PROGRAM_TYPE]
            /// </summary>
            public string ProgrammType = "SeldevanAgent";

            /// <summary>
            /// Мак адрес устройства
            /// (DEVICE_MACADDR)
            /// </summary>
            public string MacAddr { get; set; }

            /// <summary>
            /// Идентификатор устройства
            /// (DEVICEIN_ID)
            /// </summary>
            public string DeviceId { get; set; }

            /// <summary>
            /// Версия приложения
            /// (APP_VERSION)
            /// </summary>
            public string AppVersion { get; set; }

            /// <summary>
            /// Признак авторизации по pin коду
            /// (DO_CONFIRM)
            /// </summary>
            public bool DoConfirm { get; set; }

            /// <summary>
            /// PIN код
            /// (CONFIRM_CODE)
            /// </summary>
            public string ConfirmCode { get; set; }

            /// <summary>
            /// Токен авторизации
            /// (TOKEN)
            /// </summary>
            public string Token { get; set; }


            public SendInfo()
            {
            }

            /// <summary>
            /// Writes five fields as key=value pairs; Pass, DeviceId, AppVersion, ConfirmCode and
            /// Token are not included.
            /// </summary>
            public override string ToString()
            {
                return $"user={User}, os={OsType}, winuser={WinUser}, ip={IpAddr}, mac=" + MacAddr;
            }
        }
        #endregion

        #region Ответ авторизации
        /// <summary>
        /// Ответ на авторизации
        /// </summary>
        public class ReceiveInfo
        {

            /// <summary>
            /// Ид пользователя (1 - приняли успешно, 0 - ошибка)
            /// </summary>
            public int? USERID { get; set; }

            /// <summary>
            /// Лог запроса
            /// </summary>
            public int? LOGID { get; set; }

            /// <summary>
            /// Ошибка запроса 0 - нет ошибки
            /// </summary>
            public int? LOGERROR { get; set; }

            /// <summary>
            /// Сообщение авторизации
            /// </summary>
            public string ERRMSG { get; set; }

            /// <summary>
            /// Pin код авторизации
            /// </summary>
            public string CONFIRM_CODE { get; set; }

            /// <summary>
            /// Требуется ввод pin для авторизации
            /// </summary>
            public int? DO_CONFIRM { get; set; }

            public bool IsConfirmation()
            {
                // Only the value 1 asks for a PIN; null, 0 or any other value means no PIN step.
                return DO_CONFIRM == 1;
            }

            /// <summary>
            /// Ответный токен авторизации
            /// </summary>
            public string Token { get; set; }

            /// <summary>
            /// Период сбора координат к заданию
            /// </summary>
            public int TASK_INTERVAL { get; set; }

            /// <summary>
            /// Ширина фото, к которому привязаны координаты
            /// </summary>
            public int TASK_PHOTO_WIDTH { get; set; }

            /// <summary>
            /// Можно загружать в просроченные
            /// </summary>
            public int TASK_CAN_UPLOAD_EXPIRED { get; set; }

            /// <summary>
            /// Можно обрабатывать в просроченные
            /// </summary>
            public int TASK_CAN_PROCESS_EXPIRED { get; set; }

            /// <summary>
            /// Можно выезжать ([0,1,2])
            /// </summary>
            public int? CAN_OUT_TASK { get; set; }

            /// <summary>
            /// Можно выезжать
            /// </summary>
            public bool CanOutTask { get
                {
                    // Any value other than 0 allows going out, so both 1 and 2 count as allowed; a
                    // missing value (null) counts as not allowed.
                    return CAN_OUT_TASK is not 0 and not null;
                } }

            /// <summary>
            /// Доступ к расширенным функциям ПУСК ([0,1])
            /// </summary>
            public int? CAN_DEVELOPE { get; set; }

            /// <summary>
            /// Доступ к расширенным функциям ПУСК
            /// </summary>
            public bool CanDevelope { get
                {
                    // Same rule as CanOutTask: any non-zero value grants access, and null does
                    // not.
                    return CAN_DEVELOPE is not 0 and not null;
                } }

            /// <summary>
            /// Проверка обновлений раз в (часов)
            /// </summary>
            public int? UPDATES_INTERVAL { get; set; }

            /// <summary>
            /// Словарь типов бланков
            /// </summary>
            public List<DictObject> DT_DCT_BLANKTYPE { get; set; }
            /// <summary>
            /// Словарь категорий доступности
            /// </summary>
            public List<DictObject> DT_DCT_CATEGORY { get; set; }

            /// <summary>
            /// Словарь типов объекта
            /// </summary>
            public List<DictObject> DT_DCT_DELEGATTYPE { get; set; }

            /// <summary>
            /// Словарь кодов причин проблем
            /// </summary>
            public List<DictObject> DT_DCT_ISSUEREASON { get; set; }

            /// <summary>
            /// Словарь видов работ
            /// </summary>
            public List<DictObject> DT_DCT_OPERATIONTYPE { get; set; }

            /// <summary>
            /// Шаги задания
            /// </summary>
            public List<Step> Steps { get; set; }

            /// <summary>
            /// Проверка наличия ошибки при авторизации
            /// </summary>
            /// <returns></returns>
            public bool IsError()
            {
                // Lifted comparison: a null LOGERROR is not equal to 0, so a reply without the
                // field counts as an error.
                return LOGERROR != 0;
            }

            /// <summary>
            /// Derived from TASK_CAN_UPLOAD_EXPIRED and kept out of JSON, so only the raw number is
            /// read and written.
            /// </summary>
            [JsonIgnore]
            public bool CanUploadExpired
            {
                get
                {
                    // The source is a non-nullable int, so a reply without the field gives 0,
                    // which means not allowed.
                    return TASK_CAN_UPLOAD_EXPIRED != 0;
                }
            }

            [JsonIgnore]
            public bool CanProcessExpired
            {
                get
                {
                    // Any non-zero value allows it; a missing field reads as 0, which means not
                    // allowed.
                    return TASK_CAN_PROCESS_EXPIRED != 0;
                }
            }
            /// <summary>
            /// Always the exact opposite of IsError, including for null, because null == 0 is
            /// false.
            /// </summary>
            public bool IsOk()
            {
                return LOGERROR == 0;
            }

            /// <summary>
            /// Роли пользователя
            /// </summary>
            public User USER { get; set; }


            /// <summary>
            /// Only the status fields are printed; dictionaries, steps and the user are left out.
            /// </summary>
            public override string ToString()
            {
                return $"userid={USERID}, logid={LOGID}, logerror={LOGERROR}, errmsg={ERRMSG}";
            }
        }
        #endregion

        /// <summary>
        /// The request is created up front so callers can fill its fields right away; receiveInfo
        /// stays null until a reply is assigned.
        /// </summary>
        public Login()
        {
            sendInfo = new SendInfo();
        }

        /// <summary>
        /// Запрос на проверку авторизации
        /// </summary>
        public SendInfo sendInfo { get; set; }

        /// <summary>
        /// Ответ на запрос проверки авторизации
        /// </summary>
        public ReceiveInfo receiveInfo { get; set; }
    }
}
