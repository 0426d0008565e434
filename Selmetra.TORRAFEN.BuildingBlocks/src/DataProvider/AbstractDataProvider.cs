/*
 * Base for a byte store that only grows or clears and reports each change: the public Add and
 * Clear methods call the subclass's protected append or clear, then raise DataHasChanged with the
 * range affected.
 */
namespace Selmetra.TORRAFEN.BuildingBlocks.DataProvider;

public abstract class AbstractDataProvider
{
	public delegate void DataHasChangedHandler(int position, int count);

	public abstract byte ReadByte(int position);

	public abstract byte[] ReadBytes(int position, int count);

	public abstract int GetLength();

	protected abstract void AppendBytes(byte[] bytes);

	protected abstract void AppendBytes(byte[] bytes, int offset, int count);

	protected abstract void ClearBytes();

	public virtual void AddBytes(byte[] bytes)
	{
		// Length is read before the append, so the event gives where the new bytes start; with 10
		// bytes stored, adding 4 reports (10, 4).
		int position = this.GetLength();
		AppendBytes(bytes);
		if (DataHasChanged != null)
		{
			DataHasChanged(position, bytes.Length);
		}
	}

	public virtual void AddBytes(byte[] bytes, int offset, int count)
	{
		int position = this.GetLength();
		AppendBytes(bytes, offset, count);
		if (DataHasChanged != null)
		{
			DataHasChanged(position, count);
		}
	}

	public virtual void Clear()
	{
		// Clear reports the whole old range, for example (0, 10) for a store that held 10 bytes.
		int oldLength = this.GetLength();
		ClearBytes();
		if (DataHasChanged != null)
		{
			DataHasChanged(0, oldLength);
		}
	}

	public virtual event DataHasChangedHandler DataHasChanged;
}
