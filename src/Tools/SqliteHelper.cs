using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Game;
using Mono.Data.Sqlite;
using Utils;

namespace Tools
{
	/// <summary>
	/// Extension helpers that map annotated classes onto SQLite tables by reflection; table and
	/// column names go into the SQL text as they stand, only values are bound as parameters.
	/// </summary>
	public static class SqliteHelper
	{
		public static bool DoesTableExist(this IDbConnection connection, string tableName)
		{
			using (IDbCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText = @"
            SELECT COUNT(*) 
              FROM sqlite_master 
             WHERE type = 'table' 
               AND name = @tableName";

				// Paramètre sécurisé
				IDbDataParameter param = cmd.CreateParameter();
				param.ParameterName = "@tableName";
				param.Value         = tableName;
				cmd.Parameters.Add(param);

				// COUNT(*) renvoie un object (int64 dans SQLite)
				object result = cmd.ExecuteScalar();

				// Convertir en int et tester
				if (result == null || result == System.DBNull.Value) return false;
				// SQLite returns COUNT(*) as a 64-bit integer, so it is converted before
				// comparing; a null or DBNull result counts as no table.
				int count = System.Convert.ToInt32(result);
				return count > 0;
			}
		}
		
		
        private static string GetTableName<T>()
        {
        	// The attribute lookup includes inherited attributes; without a [Table] attribute the
        	// bare class name is the table name.
        	Utils.TableAttribute attribute = typeof(T).GetCustomAttribute<Utils.TableAttribute>(true);
        	return attribute == null ? typeof(T).Name : attribute.Name;
        }

        private static List<(PropertyInfo prop, string name)> GetMappings<T>()
        {
        	// Only public writable instance properties are mapped, and their declaration order
        	// sets the column order used by every SELECT, INSERT and CREATE here.
        	return typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
        		.Where(p => p.CanWrite)
        		.Select(p =>
        		{
        			Utils.ColumnAttribute attribute = p.GetCustomAttribute<Utils.ColumnAttribute>(true);
        			string name = attribute == null ? p.Name : attribute.Name;
        			return (p, name);
        		})
        		.ToList();
        }

        /// <summary>
        /// Récupère toutes les lignes de la table <typeparamref name="T"/> et les hydrate en objets.
        /// - Table name = [Table] ou typeof(T).Name
        /// - Colonnes = [Column] on properties (fallback: property name)
        /// </summary>
        public static List<T> Table<T>(this SqliteConnection sqliteConnection) where T : new()
        {
        	// Any failure, including a missing table or a column absent from it, is logged and
        	// turned into an empty list, so callers cannot tell an error from an empty table.
        	try
        	{
        		// --- métadonnées mappées ---
        		string table = GetTableName<T>();
        		List<(PropertyInfo prop, string name)> mappings = GetMappings<T>();
        		string select = string.Join(", ", mappings.Select(x => x.name));

        		// --- commande SQL ---
        		using (SqliteCommand cmd = sqliteConnection.CreateCommand())
        		{
        			cmd.CommandText = $"SELECT {select} FROM {table}";
        			List<T> results = new List<T>();

        			using (SqliteDataReader reader = cmd.ExecuteReader())
        			{
        				while (reader.Read())
        				{
        					T instance = new T();

        					foreach ((PropertyInfo prop, string name) in mappings)
        					{
        						// GetOrdinal throws when a mapped column is not in the result,
        						// which here lands in the catch below.
        						int ordinal = reader.GetOrdinal(name);
        						// A NULL column leaves the property at the value set by the
        						// constructor instead of overwriting it.
        						if (reader.IsDBNull(ordinal))
        						{
        							continue;
        						}

        						// SQLite hands back long, double, string or byte arrays, so
        						// Convert.ChangeType narrows them to the property type (the underlying
        						// type for a nullable property); a Guid makes this throw.
        						object value = Convert.ChangeType(reader.GetValue(ordinal), Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
        						prop.SetValue(instance, value);
        					}

        					results.Add(instance);
        				}
        				return results;
        			}
        		}
        	}
        	catch (System.Exception e)
        	{
        		Logger.Log("SqliteHelper.Table error: " + e);
        	}

        	return new List<T>();
        }
		
		public static LicensedPlayer GetByLicenseNumber(this IDbConnection sqLiteConnection, string licenseNumber)
		{
			// The column name is written here as it stands in the database, not taken from a
			// [Column] attribute.
			return sqLiteConnection.GetByColumn<LicensedPlayer>("licence", licenseNumber);
		}

		/// <summary>
		/// Récupère la première ligne où <paramref name="filterColumn"/> = <paramref name="value"/>
		/// pour le type <typeparamref name="T"/> (attributs [Table] et [Column] pris en charge).
		/// </summary>
		private static T GetByColumn<T>(this IDbConnection sqLiteConnection, string filterColumn, object value) where T : class, new()
		{
			// Table + colonnes
			string       tableName = GetTableName<T>();
			List<(PropertyInfo prop, string name)> mappings = GetMappings<T>();
			string selectCols = string.Join(", ", mappings.Select(m => m.name));

			// SQL
			using (IDbCommand cmd = sqLiteConnection.CreateCommand())
			{
				// Only the value is a parameter; filterColumn is pasted into the SQL, so it must
				// be a column name of the table.
				cmd.CommandText = $"SELECT {selectCols} FROM {tableName} WHERE {filterColumn} = @val LIMIT 1";
				IDbDataParameter p = cmd.CreateParameter();
				p.ParameterName = "@val";
				p.Value         = value;
				cmd.Parameters.Add(p);

				using (IDataReader  reader = cmd.ExecuteReader())
				{
					// Returns null when no row matches; exceptions are not caught here, unlike in
					// Table.
					if (!reader.Read()) return null;

					T instance = new T();
					foreach ((PropertyInfo prop, string name) in mappings)
					{
						int ordinal = reader.GetOrdinal(name);
						if (reader.IsDBNull(ordinal)) continue;

						object dbVal   = reader.GetValue(ordinal);
						object convert = Convert.ChangeType(dbVal, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
						prop.SetValue(instance, convert);
					}

					return instance;
				}
			}
		}
		
		/// <summary>
        /// Exécute une requête SELECT générique sur la table associée au type <typeparamref name="T"/>.
        /// - Table = [Table] ou typeof(T).Name
        /// - Colonnes = [Column] des propriétés (fallback = nom de la propriété)
        /// - WHERE / ORDER BY libres + paramètres nommés
        /// </summary>
        /// <param name="sqliteConnection">Connexion ouverte</param>
        /// <param name="whereClause">
        ///     SQL commençant après "WHERE", ex: "licence = @lic AND has_registered = 1 ORDER BY score DESC"
        /// </param>
        /// <param name="parameters">Dictionnaire nom → valeur pour chaque @paramètre</param>
        /// <returns>Liste d’objets hydratés</returns>
        public static List<T> Query<T>(
            this IDbConnection sqliteConnection,
            string             whereClause = null,
            IDictionary<string, object> parameters = null)
            where T : class, new()
        {
            // ─── Récupération des métadonnées ────────────────────────────────
            string table = GetTableName<T>();
            // The caller's whereClause may also carry ORDER BY or LIMIT, since it is appended
            // after WHERE as is.
            List<(PropertyInfo prop, string name)> mappings = GetMappings<T>();
            string select = string.Join(", ", mappings.Select(x => x.name));

            // ─── Construction SQL ────────────────────────────────────────────
            string sql  = $"SELECT {select} FROM {table}" +
                          (string.IsNullOrWhiteSpace(whereClause) ? "" : $" WHERE {whereClause}");

            // ─── Exécution ───────────────────────────────────────────────────
            using (IDbCommand cmd = sqliteConnection.CreateCommand())
            {
                cmd.CommandText = sql;

                // Ajout des paramètres (si fournis)
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, object> kvp in parameters)
                    {
                        IDbDataParameter p = cmd.CreateParameter();
                        // Keys must match the parameter names used in whereClause, including the
                        // "@" prefix.
                        p.ParameterName = kvp.Key;
                        p.Value         = kvp.Value;
                        cmd.Parameters.Add(p);
                    }
                }

                // ─── Lecture & hydratation ───────────────────────────────────
                List<T> results = new List<T>();

                // Errors from the SQL or from conversion propagate to the caller.
                using (IDataReader  reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T instance = new T();

                        foreach ((PropertyInfo prop, string name) in mappings)
                        {
                            int ordinal = reader.GetOrdinal(name);
                            if (reader.IsDBNull(ordinal)) continue;

                            object val = Convert.ChangeType(reader.GetValue(ordinal), Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                            prop.SetValue(instance, val);
                        }

                        results.Add(instance);
                    }
                    return results;
                }
            }
        }
        public static void CreateTable<T>(this IDbConnection connection)
		{
			// 1) Récupérer le nom de la table
			string tableName = GetTableName<T>();

			// 2) Récupérer les propriétés mappées
			List<(PropertyInfo prop, string name)> mappings = GetMappings<T>();
			// A type with no writable public property would produce "CREATE TABLE x ()", which is
			// invalid SQL, so it is rejected first.
			if (mappings.Count == 0)
			{
				throw new InvalidOperationException(
					$"Aucune colonne détectée pour le type {typeof(T).Name}");
			}

			// 3) Identifier les clés primaires
			List<string> pkCols = mappings
				.Where(m => HasPrimaryKeyAttribute(m.prop))
				.Select(m => m.name)
				.ToList();

			// 4) Construire les définitions de colonnes
			List<string> colDefs = new List<string>(mappings.Count);
			foreach ((PropertyInfo prop, string name) in mappings)
			{
				string sqlType = GetSqliteType(prop.PropertyType);
				colDefs.Add($"{name} {sqlType}");
			}

			// 5) Si on a des clés primaires, on les ajoute en contrainte
			if (pkCols.Count == 1)
			{
				// on ajoute la contrainte en fin de définition de table
				colDefs.Add($"PRIMARY KEY ({pkCols[0]})");
			}
			else if (pkCols.Count > 1)
			{
				// Several [PrimaryKey] properties form one composite key, for example "PRIMARY KEY
				// (licence, season)"; the single-key branch yields the same form.
				colDefs.Add($"PRIMARY KEY ({string.Join(", ", pkCols)})");
			}

			// 6) Générer le SQL final
			string ddl = $"CREATE TABLE IF NOT EXISTS {tableName} (" +
			             string.Join(", ", colDefs) +
			             ");";

			// 7) Exécuter
			using (IDbCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText = ddl;
				// IF NOT EXISTS means an existing table keeps its old columns; new properties are
				// not added to it.
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>Vérifie la présence de [PrimaryKey]</summary>
		private static bool HasPrimaryKeyAttribute(PropertyInfo prop)
		{
			return prop.GetCustomAttribute(typeof(Utils.PrimaryKeyAttribute), true) != null;
		}

		/// <summary>
		/// Mappe les types C# vers les types SQLite de base.
		/// À personnaliser selon vos besoins (nullable, güids, dates, etc.)
		/// </summary>
		private static string GetSqliteType(Type t)
		{
			// retirer la nullabilité
			t = Nullable.GetUnderlyingType(t) ?? t;

			if (t == typeof(string))                                  return "TEXT";
			if (t == typeof(int) || t == typeof(long)
			      || t == typeof(short) || t == typeof(byte)
			      || t == typeof(sbyte) || t == typeof(bool))             return "INTEGER";
			if (t == typeof(float) || t == typeof(double))            return "REAL";
			if (t == typeof(decimal))                                 return "NUMERIC";
			if (t == typeof(byte[]))                                  return "BLOB";

			// DateTime/Guid normalement savent stockés en TEXT (ISO8601 ou GUID string)
			if (t == typeof(DateTime)) return "TEXT";
			// Guid values are stored as text; reading them back goes through Convert.ChangeType,
			// which does not convert to Guid.
			if (t == typeof(Guid))     return "TEXT";

			// fallback
			return "TEXT";
		}
		
		// ---------- INSERT <T> ----------
		public static void Insert<T>(this IDbConnection connection, T entity)
		{
			if (entity == null) throw new ArgumentNullException(nameof(entity));

			string table    = GetTableName<T>();
			List<(PropertyInfo prop, string name)> mappings = GetMappings<T>();
			if (mappings.Count == 0)
				throw new InvalidOperationException($"Aucune colonne détectée pour le type {typeof(T).Name}");

			string[] cols   = mappings.Select(m => m.name).ToArray();
			// Parameters are numbered by position, for example three columns give "@p0, @p1, @p2",
			// matching mappings by index in the loop below.
			string[] paramN = Enumerable.Range(0, cols.Length)
			                            .Select(i => $"@p{i}")
			                            .ToArray();

			using (IDbCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText =
					$"INSERT INTO {table} ({string.Join(", ", cols)}) " +
					$"VALUES ({string.Join(", ", paramN)});";

				for (int i = 0; i < mappings.Count; i++)
				{
					object val = mappings[i].prop.GetValue(entity);
					IDbDataParameter p = cmd.CreateParameter();
					p.ParameterName = paramN[i];
					// A null property value is sent as DBNull so the column receives SQL NULL.
					p.Value         = val ?? DBNull.Value;
					cmd.Parameters.Add(p);
				}

				cmd.ExecuteNonQuery();
			}
		}
		
		// ---------- DELETE ALL ROWS IN <T> ----------
		public static void DeleteAll<T>(this IDbConnection connection)
		{
			string table = GetTableName<T>();
            
			using (IDbCommand cmd = connection.CreateCommand())
			{
				// Removes every row but keeps the table and its schema.
				cmd.CommandText = $"DELETE FROM {table};";
				cmd.ExecuteNonQuery();
			}
		}

		// ---------- DELETE <T> ----------
		public static void Delete<T>(this IDbConnection connection, object primaryKeyValue)
		{
			if (primaryKeyValue == null) throw new ArgumentNullException(nameof(primaryKeyValue));

			string table = GetTableName<T>();
			// on cherche la première propriété marquée [PrimaryKey]
			PropertyInfo pkProp = typeof(T).GetProperties()
			                               .FirstOrDefault(p => p.GetCustomAttribute<Utils.PrimaryKeyAttribute>() != null);
			// Only the first [PrimaryKey] property is used, so with a composite key this deletes
			// every row sharing that one value.
			if (pkProp == null)
				throw new InvalidOperationException($"Aucune clé primaire trouvée pour le type {typeof(T).Name}");

			// Unlike GetMappings, this attribute lookup does not include inherited attributes.
			string pkCol = pkProp.GetCustomAttribute<Utils.ColumnAttribute>()?.Name ?? pkProp.Name;

			using (IDbCommand cmd = connection.CreateCommand())
			{
				cmd.CommandText = $"DELETE FROM {table} WHERE {pkCol} = @p0;";
				IDbDataParameter p = cmd.CreateParameter();
				p.ParameterName = "@p0";
				p.Value         = primaryKeyValue;
				cmd.Parameters.Add(p);
				cmd.ExecuteNonQuery();
			}
		}

		// ---------- FIND <T> ----------
		public static T Find<T>(this IDbConnection connection, object primaryKeyValue) where T : new()
		{
			if (primaryKeyValue == null) throw new ArgumentNullException(nameof(primaryKeyValue));

			string      table  = GetTableName<T>();
			PropertyInfo pkProp = typeof(T).GetProperties()
			                               .FirstOrDefault(p => p.GetCustomAttribute<Utils.PrimaryKeyAttribute>() != null);
			if (pkProp == null)
				throw new InvalidOperationException($"Aucune clé primaire trouvée pour le type {typeof(T).Name}");

			string pkCol = pkProp.GetCustomAttribute<Utils.ColumnAttribute>()?.Name ?? pkProp.Name;

			using (IDbCommand cmd = connection.CreateCommand())
			{
				// SELECT * is used, so columns without a matching property are ignored and
				// properties without a column are skipped below.
				cmd.CommandText = $"SELECT * FROM {table} WHERE {pkCol} = @p0 LIMIT 1;";
				IDbDataParameter p = cmd.CreateParameter();
				p.ParameterName = "@p0";
				p.Value         = primaryKeyValue;
				cmd.Parameters.Add(p);

				using (IDataReader  reader = cmd.ExecuteReader())
				{
					if (!reader.Read()) return default;

					var instance = new T();
					// Unlike the other readers, this loop also visits read-only properties, whose
					// SetValue failure is swallowed by the catch.
					foreach (PropertyInfo prop in typeof(T).GetProperties())
					{
						string colName    = prop.GetCustomAttribute<Utils.ColumnAttribute>()?.Name ?? prop.Name;
						int    ordinal    = -1;

						try
						{
							ordinal = reader.GetOrdinal(colName);
						}
						catch (IndexOutOfRangeException)
						{
							// la colonne n'existe pas dans la table, ignorer
							continue;
						}

						if (reader.IsDBNull(ordinal)) continue;
						object value = reader.GetValue(ordinal);
						try
						{
							prop.SetValue(instance, Convert.ChangeType(value, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType));
						}
						catch { /* ignore erreurs de conversion */ }
					}
					return instance;
				}
			}
		}
	}
}
