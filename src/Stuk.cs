namespace LeerkrachtTools
{
    /// <summary>
    /// Voor welk gereedschap de balk open staat.
    /// </summary>
    enum Stuk { Wijs, Pen, Markeer, Gum, Knip, Lasso }
}
