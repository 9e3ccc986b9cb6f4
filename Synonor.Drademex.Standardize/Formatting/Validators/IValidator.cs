/*
 * Generic check on a single value; Validate returns nothing, so any failure surfaces by other
 * means.
 */
namespace Synonor.Drademex.Standardize.Formatting.Validators
{
	public interface IValidator<T>
	{
		void Validate(T value);
	}
}
