/*
 * Data-layer transaction that is committed or rolled back, and is disposable so it fits a using
 * block.
 */
using System;

namespace Synonor.Drademex.Standardize.Dal
{
	public interface ITransaction : IDisposable
	{
		void Begin();
		void Commit();
		void Rollback();
	}
}
