namespace VallaNix
{
    /// <summary>
    /// Marks the payloads that can stand as an order's provisional customer.
    /// </summary>
    public interface IProvisionalCustomerDto
    {
    }
}
