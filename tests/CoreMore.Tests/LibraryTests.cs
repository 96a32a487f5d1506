/*
 * Checks library pieces without the web app. An async query double lets EF Core async operators
 * such as ToListAsync run over an in-memory list. The JSON output of CSS class names is checked
 * for Class values and for a flags enum written through FlagConverter.
 */
using CoreMore.Converters;
using CoreMore.Layout;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Xunit;

namespace CoreMore.Tests
{
    public class LibraryTests
    {
        [Flags]
        private enum Look
        {
            DFlex = 1,
            ColSm6 = 2,
            JustifyContentBetween = 4
        }

        [Fact]
        public async Task Async_doubles_answer_ef_core_queries_from_a_list()
        {
            IQueryable<int> query = new TestAsyncEnumerable<int>(new List<int> { 1, 2, 3, 4 });

            Assert.Equal(new[] { 2, 4 }, await query.Where(c => c % 2 == 0).ToListAsync());
            Assert.Equal(3, await query.FirstOrDefaultAsync(c => c > 2));
            Assert.Equal(0, await query.FirstOrDefaultAsync(c => c > 9));
            Assert.Equal(3L, await query.Where(c => c > 1).LongCountAsync());
        }

        [Fact]
        public void Converters_write_css_class_names()
        {
            Assert.Equal("[\"d-flex\",\"col-sm-6\",\"col-md-12\",\"flex-row-reverse\",\"order-0\"]",
                JsonConvert.SerializeObject(new[] { Class.DFlex, Class.ColSm6, Class.ColMd12, Class.FlexRowReverse, Class.Order0 }));
            // Expects the flags value 7 to be written as one name per set bit, with each
            // PascalCase name in kebab-case, so ColSm6 becomes "col-sm-6".
            Assert.Equal("[\"d-flex\", \"col-sm-6\", \"justify-content-between\"]",
                JsonConvert.SerializeObject(Look.DFlex | Look.ColSm6 | Look.JustifyContentBetween, new FlagConverter()));
        }
    }
}
