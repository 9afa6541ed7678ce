/*
 * Named setting entity whose value is kept as JSON text, with its NHibernate mapping; the id is
 * assigned by the caller, not generated.
 */
using System;

using jalneLio.Common.Domain.BO.DB;

using NHibernate.Mapping.ByCode;
using NHibernate.Mapping.ByCode.Conformist;

namespace jalneLio.Domain.BO
{
	public class BizSetting : IEntity
	{
		public virtual Guid Id { get; set; }

		public virtual string Name { get; set; }

		public virtual string JsonValue { get; set; }
	}

	public class BizSettingMap : ClassMapping<BizSetting>
	{
		public BizSettingMap()
		{
			Id(e => e.Id, m => m.Generator(Generators.Assigned));
			Property(e => e.Name);
			Property(e => e.JsonValue);
		}
	}
}
