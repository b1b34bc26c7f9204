/*
 * Stores and serves clinical rule records through AppDbContext, with no link to any patient. Every
 * action requires an authenticated caller. ConditionExpression and RecommendationText are saved
 * and returned as plain text, and nothing in this controller evaluates them. Rules are found only
 * by integer id, and the route's int constraint keeps non-numeric ids from reaching the id-based
 * actions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using TalriTor.API.Data;
using TalriTor.API.DTOs;
using TalriTor.API.Models;

namespace TalriTor.API.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class RulesController : ControllerBase
{
    private readonly AppDbContext _db;

    public RulesController(AppDbContext db) => _db = db;

    [HttpGet]
    public async Task<IActionResult> GetAll()
    {
        // Returns every rule as its entity, active or not. IsActive is stored but not used to
        // filter.
        var rules = await _db.CdsRules.ToListAsync();
        return Ok(rules);
    }

    [HttpGet("{id:int}")]
    public async Task<IActionResult> GetById(int id)
    {
        var rule = await _db.CdsRules.FirstOrDefaultAsync(r => r.Id == id);
        if (rule == null)
            return NotFound(new { message = $"Rule {id} not found." });

        return Ok(rule);
    }

    [HttpPost]
    public async Task<IActionResult> Create([FromBody] CdsRuleRequestDto request)
    {
        // The request's RuleName fills the Name field. The id is assigned when the rule is saved.
        var rule = new CdsRule
        {
            Name = request.RuleName,
            Severity = request.Severity,
            ConditionExpression = request.ConditionExpression,
            RecommendationText = request.RecommendationText,
            IsActive = request.IsActive
        };

        _db.CdsRules.Add(rule);
        await _db.SaveChangesAsync();
        // After SaveChangesAsync, rule.Id holds the stored key, so the Location header points at
        // GetById for the new rule.
        return CreatedAtAction(nameof(GetById), new { id = rule.Id }, rule);
    }

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, [FromBody] CdsRuleRequestDto request)
    {
        var rule = await _db.CdsRules.FirstOrDefaultAsync(r => r.Id == id);
        if (rule == null)
            return NotFound(new { message = $"Rule {id} not found." });

        // Every field is replaced on the tracked rule. Setting IsActive to false here keeps the
        // row, while Delete removes it.
        rule.Name = request.RuleName;
        rule.Severity = request.Severity;
        rule.ConditionExpression = request.ConditionExpression;
        rule.RecommendationText = request.RecommendationText;
        rule.IsActive = request.IsActive;

        await _db.SaveChangesAsync();
        return Ok(rule);
    }

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        var rule = await _db.CdsRules.FirstOrDefaultAsync(r => r.Id == id);
        if (rule == null)
            return NotFound(new { message = $"Rule {id} not found." });

        // Removal follows a lookup by id only. A second delete of the same id returns 404.
        _db.CdsRules.Remove(rule);
        await _db.SaveChangesAsync();
        return NoContent();
    }
}
