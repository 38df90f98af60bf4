using System;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Sony.RaldaVo.Kernel.Database;
using Xunit;

namespace Tests.P012
{
    public class SqlKitTests
    {
        /// <summary>
        /// A SqlException as the client library makes it from a server error (class, number).
        /// </summary>
        private static SqlException ServerError(byte errorClass, int number)
        {
            ConstructorInfo errorCtor = typeof(SqlError).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)
                .OrderBy(c => c.GetParameters().Length).First(c => c.GetParameters().Length >= 7);
            object[] args = new object[errorCtor.GetParameters().Length];
            args[0] = number; args[1] = (byte)1; args[2] = errorClass; args[3] = "127.0.0.1"; args[4] = "server error " + number; args[5] = "proc"; args[6] = 1;
            for (int i = 7; i < args.Length; i++)
            {
                Type t = errorCtor.GetParameters()[i].ParameterType;
                args[i] = t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            SqlError error = (SqlError)errorCtor.Invoke(args);
            SqlErrorCollection errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            typeof(SqlErrorCollection).GetMethod("Add", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(errors, new object[] { error });
            MethodInfo create = typeof(SqlException).GetMethods(BindingFlags.NonPublic | BindingFlags.Static)
                .First(m => m.Name == "CreateException" && m.GetParameters().Length == 2);
            return (SqlException)create.Invoke(null, new object[] { errors, "10.0" });
        }

        [Fact]
        public void ServerErrorsMapToTheirExceptionTypes()
        {
            AdoHelper helper = AdoHelper.GetInstance();

            Assert.IsType<SqlTxDeadlockVictimException>(helper.ConvertException(ServerError(13, 1205)));
            Assert.IsType<SqlDiskSpaceException>(helper.ConvertException(ServerError(16, 3257)));
            GenericSqlException unmapped = helper.ConvertException(ServerError(16, 4242));
            Assert.IsType<GenericSqlException>(unmapped);
            Assert.Contains("server error 4242", unmapped.Message);
        }

        [Fact]
        public void AMappingMustNameAGenericSqlExceptionAndMustNotConflict()
        {
            AdoHelper helper = AdoHelper.GetInstance();

            Assert.Throws<ArgumentException>(() => helper.AddExceptionMapping(16, 50001, typeof(InvalidOperationException)));
            Assert.Throws<ArgumentException>(() => helper.AddExceptionMapping(13, 1205, typeof(SqlDiskSpaceException)));
        }
    }
}

namespace Tests.P012
{
    using System.Data;
    using Sony.RaldaVo.Kernel;
    using Sony.RaldaVo.Kernel.Database;
    using Xunit;

    public class ConnectionPoolTests
    {
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=media;Integrated Security=SSPI;Pooling=false";

        [Fact]
        public void AClosedConnectionGoesBackToThePoolForTheNextCaller()
        {
            SqlClientConnectionPool pool = new SqlClientConnectionPool(0, 60, ConnectionString, 30);
            IDbConnection first = pool.GetConnection();
            IDbConnection second = pool.GetConnection();
            first.Close();

            Assert.NotSame(first, second);
            Assert.Same(first, pool.GetConnection());
            pool.Dispose();
            Assert.Throws<KernelException>(() => pool.GetConnection());
        }

        [Fact]
        public void APoolRefusesAConnectionStringThatLeavesAdoPoolingOn()
        {
            Assert.Throws<System.ArgumentException>(() => new SqlClientConnectionPool(0, 60, "Data Source=127.0.0.1", 30));
        }
    }
}
