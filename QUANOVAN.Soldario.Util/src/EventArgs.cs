using System;

namespace QUANOVAN.Soldario.Util {
    /// <summary>
    /// Парные аргументы для событий
    /// </summary>
    /// <typeparam name="TData1">Первый аргумент</typeparam>
    /// <typeparam name="TData2">Второй аргумент</typeparam>
    public class EventArgs<TData1, TData2> : EventArgs {
        /// <summary>
        /// Both values are fixed at construction.
        /// </summary>
        readonly TData1 mData1;
        readonly TData2 mData2;
        /// <summary>
        /// Конструктор
        /// </summary>
        public EventArgs(TData1 pData1, TData2 pData2) {
            mData1 = pData1; mData2 = pData2;
        }

        /// <summary>
        /// Первый аргумент
        /// </summary>
        public TData1 Data1 { 
            get { return mData1; } 
        }

        /// <summary>
        /// Второй аргумент
        /// </summary>
        public TData2 Data2 { 
            get { return mData2; } 
        }
    }
}
