/*
 * Exposes clinical decision support rules under api/rules to authorized callers, with create,
 * read, update and delete passed straight to MockDataStore. The int route constraint means a
 * non-numeric id matches none of these routes.
 */
using TalriTor.API.DTOs;
using TalriTor.API.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace TalriTor.API.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    [Authorize]
    public class RulesController : ControllerBase
    {
        [HttpGet]
        public async Task<IActionResult> GetAll()
        {
            var rules = await MockDataStore.GetAllCdsRulesAsync();
            return Ok(rules);
        }

        [HttpGet("{id:int}")]
        public async Task<IActionResult> GetById(int id)
        {
            var rule = await MockDataStore.GetCdsRuleByIdAsync(id);
            if (rule == null)
                return NotFound();
            return Ok(rule);
        }

        [HttpPost]
        public async Task<IActionResult> Create([FromBody] CdsRuleRequestDto request)
        {
            var created = await MockDataStore.CreateCdsRuleAsync(request);
            // Unlike Practitioners, the body returns the whole created rule.
            return CreatedAtAction(nameof(GetById), new { id = created.Id }, created);
        }

        [HttpPut("{id:int}")]
        public async Task<IActionResult> Update(int id, [FromBody] CdsRuleRequestDto request)
        {
            // Update and Delete take 404 from the store's own result, null or false, instead of
            // loading the rule first.
            var updated = await MockDataStore.UpdateCdsRuleAsync(id, request);
            if (updated == null)
                return NotFound();
            return Ok(updated);
        }

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> Delete(int id)
        {
            var deleted = await MockDataStore.DeleteCdsRuleAsync(id);
            if (!deleted)
                return NotFound();
            return NoContent();
        }
    }
}
