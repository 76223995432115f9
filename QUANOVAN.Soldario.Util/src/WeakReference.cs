using System;

namespace QUANOVAN.Soldario.Util {
    /// <summary>
    /// Слабая ссылка
    /// </summary>
    /// <typeparam name="T">Тип класса</typeparam>
    public class WeakReference<T> where T: class {
        /// <summary>
        /// The weak reference does not stop the object from being collected.
        /// </summary>
        readonly WeakReference mRefObject;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="pObject">Объект Т</param>
        public WeakReference(T pObject) {
            mRefObject = new WeakReference(pObject);
        }

        /// <summary>
        /// Значение
        /// </summary>
        public T Value {
            get {
                // Can return null after collection even when IsAlive was just true, so read Value
                // once and check it.
                return (T)mRefObject.Target;
            }
            set {
                mRefObject.Target = value;
            }
        }

        /// <summary>
        /// Проверка, доступна ли.
        /// </summary>
        public bool IsAlive {
            get {
                return mRefObject.IsAlive;
            }
        }
    }
}
