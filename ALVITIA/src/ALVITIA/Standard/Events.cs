/*
 * No-op methods with zero to five parameters, as plain methods and as task-returning ones, plus an
 * identity function and default-value functions. They fit anywhere a delegate is required but
 * nothing should happen.
 */
using System.Threading.Tasks;

namespace ALVITIA.Standard {

    public static class Events {

        public static void Empty() {}
        public static void Empty<T>(T value) {}
        public static void Empty<T1, T2>(T1 value1, T2 value2) {}
        public static void Empty<T1, T2, T3>(T1 value1, T2 value2, T3 value3) {}
        public static void Empty<T1, T2, T3, T4>(T1 value1, T2 value2, T3 value3, T4 value4) {}
        public static void Empty<T1, T2, T3, T4, T5>(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5) {}

        /// <summary>
        /// Each EmptyTask completes synchronously and returns an already completed task, so
        /// awaiting it never waits.
        /// </summary>
        public static async Task EmptyTask() { await Task.CompletedTask; }
        public static async Task EmptyTask<T>(T value) { await Task.CompletedTask; }
        public static async Task EmptyTask<T1, T2>(T1 value1, T2 value2) { await Task.CompletedTask; }
        public static async Task EmptyTask<T1, T2, T3>(T1 value1, T2 value2, T3 value3) { await Task.CompletedTask; }
        public static async Task EmptyTask<T1, T2, T3, T4>(T1 value1, T2 value2, T3 value3, T4 value4) { await Task.CompletedTask; }
        public static async Task EmptyTask<T1, T2, T3, T4, T5>(T1 value1, T2 value2, T3 value3, T4 value4, T5 value5) { await Task.CompletedTask; }

        public static T Identity<T>(T value) => value;

        public static T0 Default<T0>() => default(T0);
        /// <summary>
        /// T0 is the return type but comes second in the type list and can't be inferred, so both
        /// must be given. For example, Default&lt;string, int&gt;("x") returns 0.
        /// </summary>
        public static T0 Default<T1, T0>(T1 value1) => default(T0);

    }

}
