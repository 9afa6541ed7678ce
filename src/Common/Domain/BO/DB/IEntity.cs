/*
 * Identity contract shared by entities and their cache rows: one Guid.
 */
using System;

namespace jalneLio.Common.Domain.BO.DB
{
	public interface IEntity
	{
		Guid Id { get; }
	}
}
